/*
 * Fills a combo box with the Unit entries of an XML unit list fetched from the host, then selects
 * the entry equal to the target's current string value. IsNeedExtraUpdating reports when the
 * selection disagrees with the enabled state; Update clears the selection of a disabled box.
 */
using System;
using System.Windows.Controls;
using System.Xml;
using AspenTech.AspenHysys.Infrastructure;

namespace Odf2Xaml
{
	public class UnitEnumeration : ComboBox
	{
		public string UnitType
		{
		  get;
		  set;
		}

		public string UnitTypeMoniker { get; set; }

		override protected void Update(string lastdata)
		{
		  string hsysdata = GetHysysData();
		  if (string.IsNullOrEmpty(hsysdata))
			  return;

		  _baseDoc = new XmlDocument();

			_baseDoc.LoadXml(hsysdata);		

			System.Windows.Controls.ComboBox cbo = (System.Windows.Controls.ComboBox)_control;

			// The XPath binding resolves against DataContext, so the document must be the
			// DataContext for any items to appear; the items are the XmlNode objects themselves.
			cbo.DataContext = _baseDoc;
			System.Windows.Data.Binding binding = new System.Windows.Data.Binding();
			binding.XPath = "/UnitList/Unit";
			cbo.SetBinding(System.Windows.Controls.ComboBox.ItemsSourceProperty, binding);
            if (TargetMoniker != null)
            {
                XmlDocument xmldata = GetAuxData(TargetMoniker, ViewableReqType.OBR_String);
                if (xmldata != null)
                {
                    int status;
                    String selstr = ExtractData(xmldata, out status);
                    if (selstr != "")
                    {
                        // Assigning the found node works because the items are those same nodes.
                        // With no match, SelectedItem gets null and nothing is selected.
                        XmlNode selected = _baseDoc.SelectSingleNode("UnitList/Unit[text()='" + selstr + "']");
                        cbo.SelectedItem = selected;
                    }
                    SetStatusStyle(status);
                    RetrieveEnableData();
                }
            }
			if (!_control.IsEnabled)
			     cbo.SelectedIndex = -1;
		}

	    protected override bool IsNeedExtraUpdating()
	    {
            bool ret = false;
            System.Windows.Controls.ComboBox cbo = (System.Windows.Controls.ComboBox)_control;

            // True when the box is enabled with no selection, or disabled with one.
            if (cbo.IsEnabled && cbo.SelectedIndex == -1)
                ret = true;
            if (!cbo.IsEnabled && cbo.SelectedIndex != -1)
                ret = true;

            return ret;
	    }
  }
}
