/*
 * A list box for enumeration data. On selection it sends the selected item's value attribute,
 * using the request type chosen by comparing that value with the item count. When it reads data
 * and the option list comes back empty, it asks for the label data instead.
 */
using System;
using System.Linq;
using AspenTech.AspenHysys.Infrastructure;
using System.Windows.Controls;
using System.Xml;

namespace Odf2Xaml
{
    public class EnumerationList : ListBox
    {
        #region OdfWidget members

        protected override void SelectionChanged()
        {
            var combo = (System.Windows.Controls.ListBox)_control;

            XmlElement item = (XmlElement)combo.SelectedItem;
            long values = 0;
            // A value that cannot be parsed counts as 0. For example, with 3 items a value of 7 is
            // sent as ReqTypeObjVar, and a value of 2 as ReqTypeObjLabel.
            long.TryParse(item.Attributes["value"].Value, out values);
            if (values > combo.Items.Count)
            {
                _fieldmgr.SetData(ViewableReqType.ReqTypeObjVar, TrackSpecMoniker, values.ToString(), null, null, null, null);
            }
            else
            {
                _fieldmgr.SetData(ViewableReqType.ReqTypeObjLabel, TrackSpecMoniker, values.ToString(), null, null, null, null);
            }
        }

        protected override string GetHysysData()
        {
            string valuee = base.GetHysysData();
            if (!string.IsNullOrEmpty(valuee))
            {
                // The fallback applies only when the text contains an empty OptList written
                // exactly as that string and a track moniker is set.
                if (valuee.Contains("<OptList></OptList>") && TrackSpecMoniker != null)
                    valuee = _fieldmgr.GetData(ViewableReqType.ReqTypeObjLabel, TrackSpecMoniker, null, null, null, null, null, null);
            }
                
            return valuee;
        }
        #endregion
    }
}
