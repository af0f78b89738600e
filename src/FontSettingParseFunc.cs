/*
 * Caches parsed font settings per font object id on top of the ParseFunc update scheme. Callers
 * store results with SetLastParseResultByDesc and read them back with GetLastParseResultByDesc.
 * CheckDataChanged empties the cache, so every font has to be stored again after each check.
 */
namespace Odf2Xaml
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml;

    /// <summary>
    /// Font Setting parseFunc
    /// </summary>
    public class FontSettingParseFunc:ParseFunc
    {
        /// <summary>
        /// Holds at most one entry per FontObjId; a later store for the same id replaces the
        /// earlier one.
        /// </summary>
        private Dictionary<FontObjId, FontSetting> _parseobjlist = new Dictionary<FontObjId,FontSetting>();
        public FontSettingParseFunc()
        {
            LastParseResult = null;
            _parseobjlist.Clear();
        }
        public override void CheckDataChanged(XmlDocument doc)
        {
            _parseobjlist.Clear();
        }

        public override bool Updated
        {
            get
            {
                // Reports that an update is needed until 11 or more distinct ids are cached, so
                // right after CheckDataChanged clears the list this is true. Writes through the
                // base setter, such as the one in the LastParseResult setter, do not change what
                // this getter returns.
                return _parseobjlist.Count < 11;
            }
        }
        public override object GetLastParseResultByDesc(object DataDesc)
        {
            // DataDesc must be a FontObjId; casting any other object fails.
            FontObjId fontid = (FontObjId)DataDesc;

            FontSetting obj = null;
            // Gives null for an id that has not been stored since the last clear.
            if (!_parseobjlist.TryGetValue(fontid, out obj))
                return null;
            return obj;
        }
        public void SetLastParseResultByDesc(object DataDesc, FontSetting parseobj)
        {
            FontObjId fontid = (FontObjId)DataDesc;

            FontSetting obj = null;
            // Adds the id when it is new, otherwise overwrites its existing entry.
            if (!_parseobjlist.TryGetValue(fontid, out obj))
            {
                _parseobjlist.Add(fontid, parseobj);
                return;
            }
            _parseobjlist[fontid] = parseobj;
        }
        public PlotWidgetParser CurrentPlotWidgetParser { get; set; }
    }
}
