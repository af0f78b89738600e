/*
 * Drives a hosted web browser object through late-bound member calls, each wrapped so that any
 * failure is ignored. The start page defaults to about:blank. On load it is replaced by Location,
 * unless Location is empty or ".", and on every view update by the text read from TargetMoniker.
 * UpdatePFS and UpdateView send the :UpdatePFS message when a flag read from the field manager is
 * nonzero, and miFl limits how often UpdateView sends it.
 */
using System;
using System.Reflection;
using System.Windows.Controls;
using AspenTech.AspenHysys.Infrastructure;

namespace Odf2Xaml
{
    public class WebBrowser : ActiveXWidget
    {
        public string Location
        {
            get;
            set;
        }

        string HomeUrl = "about:blank";
        /// <summary>
        /// Counter cycling through 0, 1 and 2 that UpdateView uses to space out :UpdatePFS
        /// messages.
        /// </summary>
        int miFl = 0;

        protected override void OnLoaded()
        {
            // Runs the base property push and tag registration before any navigation; resetting
            // miFl to 0 lets the next pending update send at once.
            base.OnLoaded();
            UpdatePFS();
            try
            {
                _axObject.GetType().InvokeMember("ScriptErrorsSuppressed", BindingFlags.SetProperty, null,
                                                  _axObject, new object[] { true });

            }
            catch (Exception)
            {
            }
            if (!string.IsNullOrEmpty(Location) &&  Location != ".")
                HomeUrl = Location;
            GoHome();
            miFl = 0;
        }

        public void Navigate(string sUrl)
        {
            // Call the Navigate function with a URL as a parameter to load the Web page
            try
            {
                _axObject.GetType().InvokeMember("Navigate", BindingFlags.InvokeMethod, null,
                                                 _axObject, new object[] { sUrl });
            }
            catch (Exception)
            {
            }
        }

        public void Zoom(double factor)
        {
            // Walks Document, body and style in turn and stops quietly at the first null.
            try
            {
                // Get the Document object of the Web browser object                   
                object oDocument = _axObject.GetType().InvokeMember("Document", BindingFlags.GetProperty, null, _axObject, null);
                if (oDocument == null) return;

                // Get the Body object of the Document object                   
                object oBody = oDocument.GetType().InvokeMember("body", BindingFlags.GetProperty, null, oDocument, null);
                if (oBody == null) return;

                // Get the style object for the body object.
                object oStyle = oBody.GetType().InvokeMember("style", BindingFlags.GetProperty, null, oBody,null);
                if (oStyle == null) return;

                // set the zoom to the style object for the body object.
                oStyle.GetType().InvokeMember("zoom", BindingFlags.SetProperty, null, oStyle, new object[] { factor });
            }
            catch(Exception)
            {
            }
        }

        public void GoBack()
        {
            try
            {   
                _axObject.GetType().InvokeMember("GoBack", BindingFlags.InvokeMethod, null,
                                                  _axObject, null);

            }
            catch (Exception)
            {
            }
        }

        public void GoForward()
        {
            try
            {
                _axObject.GetType().InvokeMember("GoForward", BindingFlags.InvokeMethod, null,
                                                  _axObject, null);

            }
            catch (Exception)
            {
            }
        }

        public void GoHome()
        {
            Navigate(HomeUrl);
        }

        public override void UpdatePFS()
        {
            // Requires IsLoaded (not _bLoaded), a specific TargetMoniker and a nonzero flag value;
            // Convert.ToInt32 throws on non-numeric text.
            if (IsLoaded && TargetMoniker == ":Location.326" && Convert.ToInt32(GetTextData(":Boolean.316", ViewableReqType.VR_INTEGER)) != 0)
                _fieldmgr.SendMessage(":UpdatePFS");
        }

        public override void UpdateView()
        {
            if (!_bLoaded) return;
            if (string.IsNullOrEmpty(TargetMoniker)) return;
            string urlstr = GetTextData(TargetMoniker, ViewableReqType.VR_TEXT);
            if (string.IsNullOrEmpty(urlstr)) return;

            // Navigates on every update with non-empty text, even when the URL is unchanged.
            HomeUrl = urlstr;
            GoHome();
            // While the flag stays nonzero, miFl goes from 0 to 1, then 2, then back to 0, so the
            // message is sent on the 1st, 4th and 7th calls and so on; a zero flag resets the
            // cycle.
            int bPending = Convert.ToInt32(GetTextData(":Boolean.316", ViewableReqType.VR_INTEGER));
            if( bPending == 0)
                miFl = 0;
            if( miFl == 0)
            {
                if (bPending != 0)
                {
                    _fieldmgr.SendMessage(":UpdatePFS");
                    miFl = 1;
                }
            }
            else
            {
                if (miFl == 1)
                    miFl = 2;
                else
                    miFl = 0;
            }
        }

    }
}
