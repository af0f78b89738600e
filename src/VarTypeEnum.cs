/*
 * Combo box that lists an object type's options and writes the chosen option's text to a target
 * moniker. GetHysysData fetches the option tree and remembers the target's current value in
 * _selected. FillCombo builds one item element per option and returns the index whose text equals
 * that value, or -1. SendSelection writes the selected item's text attribute.
 */
using System;
using System.Windows.Controls;
using System.Xml;
using AspenTech.AspenHysys.Infrastructure;

namespace Odf2Xaml
{
	public class VarTypeEnum : ComboBox
	{
		public string ObjTypeMoniker { get; set; }
		public string AccessMoniker { get; set; }

		protected override string GetHysysData()
		{
			string content = null;
			if (ObjTypeMoniker != null && TargetMoniker != null && _fieldmgr != null)
			{
				content = _fieldmgr.Builder.Hysys.GetChildrenWithRoot(ObjTypeMoniker, ObjTypeMoniker, null);
				string selOption = _fieldmgr.GetData(ViewableReqType.OBR_String, TargetMoniker, null, null, null, null, null, null);
				if (!String.IsNullOrEmpty(selOption))
				{
					XmlDocument doc = new XmlDocument();
					doc.LoadXml(selOption);
					// The current value is the text of the first child's first child; it is later
					// matched against the option text, not the option value.
					_selected = doc.FirstChild.FirstChild.InnerText;
				}
			}
			return content;
		}

		protected override int FillCombo(ref string selecteditem)
		{
			int index = -1;
			_baseDoc = new XmlDocument();
			_baseDoc.LoadXml("<Data></Data>");
			XmlElement root = _baseDoc.DocumentElement;
			XmlNodeList nlOption = _loadeddata.SelectSingleNode("root/OptList").SelectNodes("Option");
			if (nlOption != null)
			{
			    int n = 0;
			    foreach (XmlNode option in nlOption)
			    {
				    String val = option.Attributes["value"].Value;
				    XmlElement item = AddElement(_baseDoc, root, "item", val);

				    String  txt = option.Attributes["text"].Value;
				    AddAttribute(_baseDoc, item, "text", txt);
				    
				    // Matching compares text, so if several options share it, the last one wins.
				    if (!String.IsNullOrEmpty(_selected) && txt == _selected)
				    {
				        index = n;
				    }

				    n++;
			    }
			}

			return index;
		}

		protected override void SendSelection()
		{
			System.Windows.Controls.ComboBox cbo = (System.Windows.Controls.ComboBox)_control;
			
			if (cbo.SelectedIndex >= 0)
			{
				XmlElement item = (XmlElement)cbo.Items[cbo.SelectedIndex];
				string text = item.Attributes["text"].Value;
				_fieldmgr.SetData(ViewableReqType.OBR_String, TargetMoniker, text, null, null, null, null);
			}
		}

	    private string _selected;
	}
}
