/*
 * Matrix whose layout follows host data: it rebuilds columns and data when a watched unique-tag
 * value or the object inspection entries change, and otherwise does the base in-place update.
 * LoadData guards against re-entry and caches the tag value for UpdateView to compare.
 */
using AspenTech.AspenHysys.Infrastructure;

namespace Odf2Xaml
{
    public class WorkSheetMatrix : Matrix
    {
        /// <summary>
        /// While this is set, further LoadData calls return at once.
        /// </summary>
        private bool _loading = false;
        protected override void LoadData()
        {
            if (!_loading)
            {
                _loading = true;
                if (CombineFixAndDynInfos && _content != null && _content.Length == CountOfFixInfos)
                {
                    _uniquetag = LoadUniqueTag();
                    base.LoadData();
                }
                else
                {
                    if (_content != null)
                    {
                        base.LoadData();
                        _loading = false;

                        // With no tag and no inspection entries, every content entry counts as
                        // fixed.
                        if (UniqueTag == null && ObjInspectEntries == null && CountOfFixInfos != _content.Length)
                            CountOfFixInfos = _content.Length;
                    }

                    // An empty tag makes the next branch run, so the data is loaded a second time,
                    // now with the tag's value cached.
                    if (UniqueTag == null && ObjInspectEntries == null)
                        UniqueTag = "";

                    if (UniqueTag != null)
                    {
                        _loading = false;
                        _uniquetag = LoadUniqueTag();
                        base.LoadData();
                    }
                }
                _loading = false;
            }
        }

        public override void UpdateView()
        {
            if (!_bLoaded) return;

            // One update after a tracked event is skipped, and the flag is cleared so the next
            // update runs.
            if (_trackevent)
            {
                _trackevent = false;
                return;
            }

            if (UniqueTag != null || ObjInspectEntries != null)
            {
                if (Content != null)
                {
                    bool needreload = false;
                    if (UniqueTag != null)
                    {
                        // A difference from the cached value means the layout changed and forces a
                        // full rebuild.
                        needreload = _fieldmgr.GetData(ViewableReqType.OBR_Integer, UniqueTag, null, null, null, null, null, null) != _uniquetag;
                        if (needreload)
                            _uniquetag = LoadUniqueTag();
                    }
                    else
                    {
                        needreload = LoadObjInspectEntries(true);
                    }

                    if (needreload)
                    {
                        // Data is detached and columns are dropped before reloading, then the grid
                        // is resized and rebound to the rebuilt document.
                        _baseDoc = null;
                        _grid.Columns.Clear();
                        _grid.DataContext = null;
                        base.LoadData();
                        Resize();
                        _grid.DataContext = _baseDoc;
                        RetrieveEnableData();
                    }
                    else
                        base.UpdateView();
                }
                else
                {
                    if (Content == null)
                        LoadData();
                }
            }
            else
                base.UpdateView();
        }
    }
}
