/*
 * A list box widget that lets the user walk through folders and drives and writes the chosen
 * folder-plus-file-mask path back to a bound field. The field value is a path whose text after the
 * last backslash is a file mask. DirectUpdateDirsDrives splits that value into baseLocation and
 * baseMask, then ScanLocations refills the shared ObservableCollection with "..", the subfolders
 * and the ready drives. A double-click builds a new path from the selected entry, sends it to the
 * field manager under TargetMoniker and rescans at once. The Loaded handler must run first,
 * because both the double-click handler and UpdateView do nothing until _bLoaded is set.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Markup;
using System.IO;
using AspenTech.AspenHysys.Infrastructure;

namespace Odf2Xaml
{
    [ContentProperty("Content")]
    public class FileLocationList : OdfWidget
    {
        /// <summary>
        /// Entry always listed first so the user can go up one level; the double-click handler
        /// compares the selection against this exact text.
        /// </summary>
        const string strNavParent = "..";
        /// <summary>
        /// Full path-plus-mask last scanned, e.g. C:\Data\*.txt; UpdateDirsDrives compares incoming
        /// field values with it to skip needless rescans.
        /// </summary>
        string baseLocationMask = null;
        /// <summary>
        /// Folder part of baseLocationMask, e.g. C:\Data, with a trailing backslash added for a
        /// drive root such as C:\.
        /// </summary>
        string baseLocation = null;
        /// <summary>
        /// Text after the last backslash, e.g. *.txt; it is kept unchanged while the user
        /// navigates.
        /// </summary>
        string baseMask = null;
        /// <summary>
        /// Bound as the list box's ItemsSource, so clearing and adding here updates the visible
        /// list directly.
        /// </summary>
        ObservableCollection<string> fileLocDirsDrives;

        public FileLocationList() : base()
        {
            // The ListBox is the widget's inner control; the other members cast _control back to
            // ListBox.
            _control = new System.Windows.Controls.ListBox();
            this.Loaded += this.FileLocationList_Loaded;
            _control.Loaded += this.wpfControl_Loaded;

            fileLocDirsDrives = new ObservableCollection<string>();
            ((System.Windows.Controls.ListBox)_control).ItemsSource = fileLocDirsDrives;
            ((System.Windows.Controls.ListBox)_control).MouseDoubleClick += FileLocationList_MouseDoubleClick;
        }

        private void FileLocationList_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            System.Windows.Controls.ListBox fileLocDirsDrivesListBox = (System.Windows.Controls.ListBox)_control;
            // make sure it's been loaded and has something selected
            if (_bLoaded && fileLocDirsDrivesListBox.SelectedIndex >= 0 && !string.IsNullOrWhiteSpace(TargetMoniker))
            {
                string strSelectedFolder = fileLocDirsDrivesListBox.SelectedItem as string;
                if (string.IsNullOrWhiteSpace(strSelectedFolder))
                {
                    return;
                }

                // Defaults to the current path, so if going up is not possible the same value is
                // written back.
                string strNewFolderMask = baseLocationMask;

                // DriveInfo names end with a backslash (e.g. "D:\") and folder names do not, which
                // is how drives are told apart; picking D:\ gives D:\*.txt and also changes the
                // process current directory.
                if (strSelectedFolder.EndsWith(@"\")) // drive
                {
                    strNewFolderMask = strSelectedFolder + baseMask;
                    Directory.SetCurrentDirectory(strSelectedFolder);
                }
                else if (strSelectedFolder == strNavParent)
                {
                    // Going up: for C:\Data\Sub the last backslash is at index 7, giving
                    // C:\Data\*.txt; a location with no backslash leaves the path unchanged.
                    int iLastSlash = baseLocation.LastIndexOf(@"\");
                    if (iLastSlash > 0)
                    {
                        strNewFolderMask = baseLocation.Substring(0, iLastSlash) + @"\" + baseMask;
                    }
                }
                else // subFolder
                {
                    // Subfolder: C:\Data plus Sub gives C:\Data\Sub\*.txt.
                    strNewFolderMask = baseLocation + @"\" + strSelectedFolder + @"\" + baseMask;
                }
                
                // The field is written first, then the list is rescanned directly; because this
                // sets baseLocationMask, a later UpdateView carrying the same value is skipped.
                this._fieldmgr.SetData(ViewableReqType.EngUnitIdentifier, this.TargetMoniker, strNewFolderMask);
                DirectUpdateDirsDrives(strNewFolderMask);
            }
        }

        /// <summary>
        /// One-time setup, guarded by _bLoaded because Loaded can fire again when the element
        /// re-enters the visual tree.
        /// </summary>
        void FileLocationList_Loaded(object sender, RoutedEventArgs e)
        {
            if (!_bLoaded)
            {
                this.SetStyle("ListBox");
                this.WidgetLoaded();

                System.Windows.Controls.ListBox fileLocDirsDrivesListBox = ((System.Windows.Controls.ListBox)_control);
                // Fills the list from the field's current value before trying to scroll to a
                // selection.
                this.UpdateDirsDrives();
                if (fileLocDirsDrivesListBox.SelectedItem != null)
                {
                    fileLocDirsDrivesListBox.ScrollIntoView(fileLocDirsDrivesListBox.SelectedItem);
                }

                if (MaxHeight != Double.NaN)
                {
                    this._control.MaxHeight = this.MaxHeight;
                }

                this.ApplyBackgroundColor();
                // Set last; until now double-clicks and UpdateView are ignored.
                _bLoaded = true;
            }
        }
        /// <summary>
        /// Refreshes only after loading, then rescans only if the field value has changed.
        /// </summary>
        public override void UpdateView()
        {
            if (!_bLoaded)
                return;

            base.UpdateView();

            UpdateDirsDrives();
        }

        private void UpdateDirsDrives()
        {
            int dummy = -1;
            // ExtractData returns the field value as text; its out value is not used here.
            string strFolderMaskToUpdate = ExtractData(out dummy);
            // An empty value or the value already shown leaves the list untouched.
            if (string.IsNullOrWhiteSpace(strFolderMaskToUpdate) || baseLocationMask == strFolderMaskToUpdate)
            {
                return;
            }
            DirectUpdateDirsDrives(strFolderMaskToUpdate);
        }

        private void DirectUpdateDirsDrives(string strFolderMaskToUpdate)
        {
            // Stored before parsing, even when the value has no backslash and no scan follows.
            baseLocationMask = strFolderMaskToUpdate;
            // Splits at the last backslash: C:\Data\*.txt gives baseLocation C:\Data and baseMask
            // *.txt; with no backslash, both keep their earlier values.
            int iLastSlash = baseLocationMask.LastIndexOf(@"\");
            if (iLastSlash >= 0)
            {
                baseLocation = baseLocationMask.Substring(0, iLastSlash);
                baseMask = baseLocationMask.Substring(iLastSlash + 1);
                
                                
                // For C:\*.txt the folder part is "C:", which on Windows means the drive's current
                // directory rather than its root, so a backslash is added.
                if (baseLocation.EndsWith(":"))
                {
                    baseLocation = baseLocation + @"\";
                }

                ScanLocations(baseLocation);
            }
        }

        private void ScanLocations(string strBaseLocation)
        {
            try
            {
                // The list is cleared and ".." added before anything that can throw, so a failed
                // scan still leaves ".." and any entries added before the error.
                fileLocDirsDrives.Clear();

                // insert parent navigation
                fileLocDirsDrives.Add(strNavParent);

                DirectoryInfo dirInfoBase = new DirectoryInfo(strBaseLocation);

                DirectoryInfo[] baseSubDirInfos = dirInfoBase.GetDirectories();
                foreach (DirectoryInfo dirInfo in baseSubDirInfos)
                {
                    fileLocDirsDrives.Add(dirInfo.Name);
                }

                // Drives follow the subfolders on every scan; drives whose IsReady is false, such
                // as an empty removable drive, are left out.
                DriveInfo[] allDrives = DriveInfo.GetDrives();
                foreach (DriveInfo drive in allDrives)
                {
                    if (drive.IsReady)
                    {
                        fileLocDirsDrives.Add(drive.Name);
                    }
                }
            }
            catch
            {
                // Any error, such as a missing folder or denied access, ends the scan silently
                // with a partial list.
                return;
            }
        }

        /// <summary>
        /// Write-only; drops everything up to and including the first backslash-n pair, then a
        /// leading quote-n pair, and turns the remaining quote-n pairs into new lines, e.g.
        /// Title\nA"nB becomes A, a line break, then B; null or empty leaves the tooltip unchanged.
        /// </summary>
        public string FlyByDescription
        {
            set
            {
                string strFlyByDescription = value;
                if (!string.IsNullOrEmpty(strFlyByDescription))
                {
                    if (strFlyByDescription.Contains("\\n"))
                    {
                        strFlyByDescription = strFlyByDescription.Substring(strFlyByDescription.IndexOf("\\n") + "\\n".Length);
                    }
                    if (strFlyByDescription.StartsWith("\"n"))
                    {
                        strFlyByDescription = strFlyByDescription.Substring(strFlyByDescription.IndexOf("\"n") + "\"n".Length);
                    }
                    if (strFlyByDescription.Contains("\"n"))
                    {
                        strFlyByDescription = strFlyByDescription.Replace("\"n", System.Environment.NewLine);
                    }
                    _control.ToolTip = strFlyByDescription;
                }
            }
        }
    }
}
