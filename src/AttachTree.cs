/*
 * Tree of the children of RootMoniker with the given AttachmentType, read as PropertyRead;
 * choosing an item passes its header text to SetChild together with TrackSpecMoniker.
 */
using System.Windows.Controls;
using AspenTech.AspenHysys.Infrastructure;

namespace Odf2Xaml
{
    public class AttachTree : TreeView
    {
        public override ViewableReqType DataType
        {
            get
            {
                return ViewableReqType.PropertyRead;
            }
        }

        protected override string LoadTree()
        {
            string retVal = null;
            // Without RootMoniker, ConvertString is given null.
            if (RootMoniker != null)
            {
                retVal = _fieldmgr.GetChildren(RootMoniker, AttachmentType);
            }

            return ConvertString(retVal);
        }

        protected override void ItemSelected()
        {
            if (_currentitem != null)
            {
                string name = _currentitem.Header as string;
                _fieldmgr.SetChild(RootMoniker, TrackSpecMoniker, AttachmentType, name);
            }
        }
    }
}
