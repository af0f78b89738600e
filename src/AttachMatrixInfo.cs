/*
 * Matrix column whose cells choose an attached object from a sorted, de-duplicated option list
 * shown in a popup in attach mode; values are read and written as PropertyRead.
 */
using System;
using System.Xml;
using AspenTech.AspenHysys.Infrastructure;
using AspenTech.AspenHysys.Localization;

namespace Odf2Xaml
{
    /// <summary>
    /// MatrixInfo whose cells select an attached object from a sorted list.
    /// </summary>
    public class AttachMatrixInfo : EnumMatrixInfo
    {
        public AttachMatrixInfo()
        {
            _popup.AttachMode = true;
            EmptyText = ODFWidgetRes.Str_Empty;
        }

        public override ViewableReqType DataType
        {
            get
            {
                return ViewableReqType.PropertyRead;
            }
        }

        public override XmlDocument GetData()
        {
            XmlDocument doc = base.GetData();
            // When an expandable "[]" moniker returns empty data, the row-0 moniker is read
            // instead: "Feeds[].Name" is retried as "Feeds0.Name", and that result replaces the
            // document's content.
            if (doc != null && doc.DocumentElement.InnerText == "" && Expand != null && Moniker.Contains("[]"))
            {
                string firstMoniker = Moniker.Replace("[]", "0");
                string result = _fieldmgr.GetData(ViewableReqType.PropertyRead, firstMoniker, null, null, null, null, null, null);
                doc.LoadXml(result);
            }
            return doc;
        }

        public override string GetCellText(XmlNode node)
        {
            if (!IsReady(node))
            {
                return string.Empty;
            }

            // A cell whose value is blank or whitespace shows EmptyText, which the constructor
            // sets from a localized resource.
            string result = EmptyText;
            if (!string.IsNullOrWhiteSpace(node.FirstChild.InnerText))
            {
                result = node.FirstChild.InnerText;
            }
            return result;
        }

        protected override void FillEnumList(XmlNode node)
        {
            notSortedlist.Clear();
            enumlist.Clear();
            node = LocateLeafValueNode(node);
            if (node == null)
            {
                return;
            }

            // Option texts are de-duplicated. notSortedlist keeps their arrival order, enumlist is
            // sorted before it fills the popup, and filterselection gets a 1 for each option
            // added.
            foreach (XmlNode option in node.SelectNodes("OptList/Option"))
            {
                if (!enumlist.Contains(option.InnerText))
                {
                    notSortedlist.Add(option.InnerText);
                    enumlist.Add(option.InnerText);
                    filterselection.Add(1);
                }
            }

            _popup.Clear();
            enumlist.Sort();
            int count = enumlist.Count;
            for (int i = 0; i < count; i++)
            {
                string text = (string)enumlist[i];
                _popup.Add(text);
            }
        }
    }
}
