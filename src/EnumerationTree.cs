/*
 * Fills a tree view with enumeration options. Without AddLevel it adds one flat row per child of
 * the builder's enum root and returns null. With AddLevel, a space-separated list of option
 * values, each listed value opens a deeper level under the previous item, and a smaller value
 * climbs back out. The nested result is returned as an XML string of item elements with value and
 * name attributes.
 */
using System;
using AspenTech.AspenHysys.Infrastructure;
using System.Windows.Controls;
using System.Xml;
using System.Windows;
using System.Xml.XPath;
using System.Xml.Linq;

namespace Odf2Xaml
{
    public class EnumerationTree : TreeView
    {
        public string AddLevel { set; get; }
        public override ViewableReqType DataType
        {
            get { return ViewableReqType.ReqTypeObjLabel; }
        }

        protected override string LoadTree()
        {
            if (AddLevel == null)
            {
                var itemsControl = (System.Windows.Controls.TreeView)_control;

                var root = _fieldmgr.Builder.GetEnumRoot(EnumMoniker, DataType);
                if (root != null)
                {
                    foreach (XmlNode child in root.ChildNodes)
                    {
                        // The header shows attribute v2 and the Tag holds v1.
                        var level = child.Attributes["v2"].Value;
                        var value = child.Attributes["v1"].Value;

                        var newitem = new TreeViewItem();
                        newitem.Header = level;
                        newitem.Tag = value;
                        itemsControl.Items.Add(newitem);
                    }
                }

                return null;
            }

            var levels = AddLevel.Split(' ');
            var maxLevel = levels.Length;
            var levelValues = new int[maxLevel];
            for (int i = 0; i < maxLevel; i++)
            {
                var value = -1;
                // A token that is not a number leaves 0 at its position.
                if (int.TryParse(levels[i], out value))
                    levelValues[i] = value;
            }

            var iLevel = 0;

            XDocument xd = new XDocument();
            xd.Add(new XElement("root"));
            var item = xd.Root;

            var itemString = _fieldmgr.GetData(ViewableReqType.ReqTypeObjLabel, EnumMoniker, null, null, null, null, null, null);
            XmlDocument doc = new XmlDocument();
            // An empty reply leaves the document empty, so no options are read and the result is
            // just the empty root element.
            if (itemString != "")
                doc.LoadXml(itemString);
            var list = doc.SelectSingleNode("//OptList");
            if (list != null)
            {
                int iValue = 0;
                int iCurrentValue = levelValues[iLevel];
                foreach (XmlNode child in list.ChildNodes)
                {
                    int index = 0;
                    int.TryParse(child.Attributes["value"].Value, out index);

                    // Reaching the next threshold nests the option under the current item. After
                    // the last level the threshold becomes 1000000, so values below it never nest
                    // deeper. For example, "10 20" with values 0, 5, 10, 12, 20, 21 gives root
                    // items 0 and 5, then 10 and 12 under 5, then 20 and 21 under 12.
                    if (index >= iCurrentValue)
                    {
                        iValue = iCurrentValue;
                        if (iLevel < maxLevel - 1)
                            iCurrentValue = levelValues[++iLevel];
                        else
                            iCurrentValue = 1000000;

                        XElement newItem = new XElement("item");
                        newItem.SetAttributeValue("value", index.ToString());
                        newItem.SetAttributeValue("name", child.InnerText);

                        item.Add(newItem);
                        item = newItem;
                    }
                    else if (index >= iValue)
                    {
                        XElement newItem = new XElement("item");
                        newItem.SetAttributeValue("value", index.ToString());
                        newItem.SetAttributeValue("name", child.InnerText);

                        // The first item of a level is added as a child; the options after it
                        // become siblings.
                        if (item == xd.Root)
                            item.Add(newItem);
                        else
                            item.AddAfterSelf(newItem);

                        item = newItem;
                    }
                    else if (index < iValue)
                    {
                        // Each step climbs one parent and takes the threshold below the one just
                        // left as the new floor, until the value fits. For example, after 21 a
                        // value of 15 climbs back to beside 12.
                        while (index < iValue)
                        {
                            item = item.Parent;

                            iCurrentValue = iValue;
                            for (int i = 0; i < maxLevel; ++i )
                            {
                                if (levelValues[i] == iCurrentValue)
                                {
                                    iLevel = i;
                                    if (iLevel > 0)
                                        iValue = levelValues[iLevel - 1];
                                    else
                                        iValue = 0;

                                    break;
                                }

                            }
                        }



                        XElement newItem = new XElement("item");
                        newItem.SetAttributeValue("value", index.ToString());
                        newItem.SetAttributeValue("name", child.InnerText);

                        if (item == xd.Root)
                            item.Add(newItem);
                        else
                            item.AddAfterSelf(newItem);

                        item = newItem;
                    }
                }
            }

            return xd.ToString();
        }

        public override void UpdateView()
        {
            // The base view is refreshed before the item states are updated.
            base.UpdateView();
            UpdateStates();
        }
    }
}
