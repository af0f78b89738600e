using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using Infrastructure = AspenTech.AspenHysys.Infrastructure;


namespace Odf2Xaml
{
    /// <summary>
    /// List of plies. The static fields carry the chosen tag from the instance that changed it to
    /// the instance rebuilt during UpdateView, so the new list can reselect that ply.
    /// </summary>
    public class PlyPickerList : EnumerationList
    {
        private int? _startingTag = null; // Ply for Backup/Restore of the specific Ply PickList.
        private string _replacedPly = null; // Ply identifier - helps not to mixing up with different plpickerlists
        /// <summary>
        /// These are static so a list constructed while another instance is inside SelectionChanged
        /// can read them. They are set only around the UpdateView call there.
        /// </summary>
        private static bool _inSelectionChanged = false; //Set to True during processing in the [SelectionChanged] method.
        // Store the data in a way that can be accessed from different instances, by static.
        static int _newTag;
        static string _plyInUpdate;

        public PlyPickerList()
        {
            Loaded += PlyPickerList_Loaded;

            //plpickerlist is about to be recreated?
            if (_inSelectionChanged) // Ply is within following events order: PLyPreview->[instance old + instance new]->PlyPreview
            {
                // This constructor runs inside UpdateView, so the pending tag and ply ID are
                // copied now. UpdateSelection reads them later, after the static values have been
                // reset.
                _startingTag = _newTag;
                _replacedPly = _plyInUpdate;
            }
        }

        private void PlyPickerList_Loaded(object sender, RoutedEventArgs e)
        {
            if (_control != null)
            {
                (_control as System.Windows.Controls.ListBox).Name = "plypickerlist_listbox";
            }
        }

        protected override string GetHysysData()
        {
            String sResult = null;

            if (EnumMoniker != null && _fieldmgr != null)
            {
                sResult = _fieldmgr.GetData(Infrastructure.ViewableReqType.VIZ_GETENUMLIST, EnumMoniker);
            }
            return sResult;
        }

        override protected void SelectionChanged()
        {
            XmlElement elem = (XmlElement)(_control as System.Windows.Controls.ListBox).SelectedItem; // It might not work for Entry Cell.
            int nRet = 0;
            // A value that is not an integer is treated as 0.
            Int32.TryParse(elem.Attributes["value"].Value, out nRet);
            // For the sub-view selector, nothing is sent as data. Only the view state below
            // changes.
            if (TargetMoniker != null && TargetMoniker != m_SubViewMgrSelector)
            {
                this.SendData(nRet.ToString());
            }
            _fieldmgr.Builder.SetViewState(TargetViewable, nRet, _fieldmgr);
            // Set before UpdateView so any PlyPickerList created during it picks up the tag and
            // ply ID. Reset right after, so later constructions are not affected.
            _inSelectionChanged = true; // to access the new tag number
            _newTag = nRet;
            _plyInUpdate = ID;
            _fieldmgr.Builder.UpdateView();
            _plyInUpdate = null;
            _inSelectionChanged = false;

            // don't do it if this code is being used by the Fluid Properties UI
            if (Global.helpManager != null && elem != null && !String.IsNullOrWhiteSpace(elem.InnerText))
            {
                Global.helpManager.PlyName = elem.InnerText;
            }
        }

        const string m_SubViewMgrSelector = ":SubViewMgr.0";

        override protected void UpdateSelection() // select the ListBoxItem that sends the TargetWidget a TargetMoniker or TargetViewable
        {
            System.Windows.Controls.ListBox lb = _control as System.Windows.Controls.ListBox;
            if (lb == null) return;

            bool bFound = false;

            // The sub-view selector is matched against the current view code rather than against
            // data.
            if (TargetMoniker == m_SubViewMgrSelector)
            {
                long nValue = _fieldmgr.Builder.ViewCode(TargetViewable, _fieldmgr);
                string value = nValue.ToString();

                foreach (XmlElement item in lb.Items)
                {
                    if (item.Attributes["value"].Value == value)
                    {
                        bFound = true;
                        lb.SelectedItem = item;
                        break;
                    }
                }
            }
            else if (TargetMoniker != null)
            {
                string data = _fieldmgr.GetData(Infrastructure.ViewableReqType.VIZ_GETENUMLIST, TargetMoniker);
                XmlDocument doc = new System.Xml.XmlDocument();
                // The current value is the text of the first child of the returned enumeration
                // document.
                doc.LoadXml(data);

                string value = doc.DocumentElement.FirstChild.InnerText;

                foreach (XmlElement item in lb.Items)
                {
                    if (item.Attributes["value"].Value == value)
                    {
                        bFound = true;
                        lb.SelectedItem = item;
                        break;
                    }
                }
            }
            else
            {
                //Restore the last selected Ply after Backup.
                if (_startingTag.HasValue && _replacedPly == ID)
                {
                    foreach (XmlElement item in lb.Items)
                    {
                        int nRet = 0;
                        if (Int32.TryParse(item.Attributes["value"].Value, out nRet))
                        {
                            int? tempValue = _startingTag;
                            if (tempValue == nRet)
                            {
                                bFound = true;
                                lb.SelectedItem = item;
                                break;
                            }
                        }
                    }
                }
            }

            // Nothing matched, so the base selection applies.
            if (!bFound)
            {
                base.UpdateSelection();
            }
        }
    }
}
