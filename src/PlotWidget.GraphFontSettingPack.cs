/*
 * Applies parsed font settings (family, bold/italic style, size, colour) to the graph title, the
 * legend, and the title or scale labels of each axis. CalcuteFontStyle picks a face name from the
 * installed system fonts that matches the requested decorations, using face names in the current
 * UI culture. SetFont appends that face name to the family name and assigns the result to the
 * target chosen by the setting's font id. Settings are re-parsed on every read of
 * GraphFontSetting, keyed by ParseId together with the pack's fontid.
 */
namespace Odf2Xaml
{
    using AspenTech.Visualisation.Controls.Plot;
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using System.Windows;
    using System.Windows.Markup;
    using System.Windows.Media;

    public class GraphFontSettingPack : PlotPropPack
    {
        private Odf2Xaml.FontSetting _GraphFontSetting;

        /// <summary>
        /// Orders face names by length, shortest first, so the plainest matching face is chosen.
        /// Names of equal length may end up in any order.
        /// </summary>
        private static int FontStyleComparison(string x, string y)
        {
            return (x.Length - y.Length);
        }

        /// <summary>
        /// Returns the shortest face name of the named family that fits the requested decorations,
        /// or "" when none fits. With neither Bold nor Italic set, key stays "", no branch below
        /// adds anything, and the result is "". Bold accepts "bold" or "black" faces; italic
        /// accepts "italic" or "oblique"; both needs one word from each pair.
        /// </summary>
        private static string ChooseFontStyle(string FontFamilyName, FontDecorations StyleKey)
        {
            string key = "";
            if (((StyleKey & FontDecorations.Bold) != 0) && ((StyleKey & FontDecorations.Italic) != 0))
            {
                key = "BoldItalic";
            }
            else if (((StyleKey & FontDecorations.Bold) == 0) && ((StyleKey & FontDecorations.Italic) != 0))
            {
                key = "Italic";
            }
            else if (((StyleKey & FontDecorations.Bold) != 0) && ((StyleKey & FontDecorations.Italic) == 0))
            {
                key = "Bold";
            }
            List<string> list = new List<string>();
            // Only face-name entries whose language tag equals the lowercased UI culture name (for
            // example "en-us") are considered.
            string name = Thread.CurrentThread.CurrentUICulture.Name.ToLower();
            foreach (FontFamily family in Fonts.SystemFontFamilies)
            {
                if (family.Source == FontFamilyName)
                {
                    foreach (Typeface typeface in family.GetTypefaces())
                    {
                        foreach (KeyValuePair<XmlLanguage, string> pair in typeface.FaceNames)
                        {
                            if (pair.Key.ToString() == name)
                            {
                                string tmpFaceName = pair.Value.Clone() as string;
                                tmpFaceName = tmpFaceName.ToLower();
                                if (key == "Bold")
                                {
                                    if (tmpFaceName.Contains("bold") || tmpFaceName.Contains("black"))
                                    {
                                        list.Add(pair.Value);
                                    }
                                }
                                else if (key == "Italic")
                                {
                                    if (tmpFaceName.Contains("italic") || tmpFaceName.Contains("oblique"))
                                    {
                                        list.Add(pair.Value);
                                    }
                                }
                                else if (key == "BoldItalic")
                                {
                                    if ((tmpFaceName.Contains("italic") && tmpFaceName.Contains("bold")) || (tmpFaceName.Contains("italic") && tmpFaceName.Contains("black")) || (tmpFaceName.Contains("oblique") && tmpFaceName.Contains("bold")) || (tmpFaceName.Contains("oblique") && tmpFaceName.Contains("black")))
                                    {
                                        list.Add(pair.Value);
                                    }
                                }
                                // Only the first face-name entry in the UI culture is examined for
                                // each typeface.
                                break;
                            }
                        }
                    }
                    // The search stops at the first system family whose Source exactly equals the
                    // requested name, so a mismatch in case or spelling yields "".
                    break;
                }
            }
            if (list.Count > 0)
            {
                // Example: for Bold the candidates "Bold", "Black" and "Bold Italic" have lengths
                // 4, 5 and 11, so "Bold" is returned.
                list.Sort(new Comparison<string>(Odf2Xaml.GraphFontSettingPack.FontStyleComparison));
                return list[0];
            }
            return "";
        }

        /// <summary>
        /// Returns null only for a null setting. For bold+italic it falls back to a bold face, then
        /// an italic face. Example: if a family has only "Bold" and "Italic" faces, the bold-italic
        /// search returns "", the bold search returns "Bold", and "Bold" is the result.
        /// </summary>
        public static string CalcuteFontStyle(Odf2Xaml.FontSetting fsetting)
        {
            if (fsetting == null)
            {
                return null;
            }
            string key = "";
            if (((fsetting.Decorations & FontDecorations.Bold) != 0) && ((fsetting.Decorations & FontDecorations.Italic) != 0))
            {
                key = ChooseFontStyle(fsetting.FontFamilyName, fsetting.Decorations);
                if (key == "")
                {
                    key = ChooseFontStyle(fsetting.FontFamilyName, FontDecorations.Bold);
                    if (key == "")
                    {
                        key = ChooseFontStyle(fsetting.FontFamilyName, FontDecorations.Italic);
                    }
                }
            }
            else
            {
                key = ChooseFontStyle(fsetting.FontFamilyName, fsetting.Decorations);
            }
            return key;
        }

        /// <summary>
        /// Builds the family as name plus a space plus the face name, for example "Arial" + " " +
        /// "Bold" gives "Arial Bold". Title and legend receive family, size and colour. X and Y
        /// labels receive family, colour and size. Y2 and Z labels, and every scales case, receive
        /// only family and colour.
        /// </summary>
        public void SetFont(Odf2Xaml.FontSetting fsetting)
        {
            string str = CalcuteFontStyle(fsetting);
            if (str != null)
            {
                // The target is chosen by the setting's own fontid, not by the pack's fontid
                // property used for parsing.
                switch (fsetting.fontid)
                {
                    case FontObjId.Title:
                        base.graph.TitleFontFamily = new FontFamily(fsetting.FontFamilyName + " " + str);
                        base.graph.TitlePointSize = fsetting.Size;
                        base.graph.TitleColour = fsetting.Colour;
                        break;

                    case FontObjId.XLabel:
                    {
                        IGraphAxis axis = base.graph.Axes.GetAxis(PlotAxisID.XAxis);
                        axis.TitleFontFamily = new FontFamily(fsetting.FontFamilyName + " " + str);
                        axis.SetVisualElementColour(PlotAxisVisualElements.Title, fsetting.Colour);
                        axis.TitleFontSize = fsetting.Size;
                        break;
                    }
                    case FontObjId.YLabel:
                    {
                        IGraphAxis axis = base.graph.Axes.GetAxis(PlotAxisID.YAxis);
                        axis.TitleFontFamily = new FontFamily(fsetting.FontFamilyName + " " + str);
                        axis.SetVisualElementColour(PlotAxisVisualElements.Title, fsetting.Colour);
                        axis.TitleFontSize = fsetting.Size;
                        break;
                    }
                    case FontObjId.Y2Label:
                    {
                        IGraphAxis axis = base.graph.Axes.GetAxis(PlotAxisID.Y2Axis);
                        axis.TitleFontFamily = new FontFamily(fsetting.FontFamilyName + " " + str);
                        axis.SetVisualElementColour(PlotAxisVisualElements.Title, fsetting.Colour);
                        break;
                    }
                    case FontObjId.ZLabel:
                    {
                        IGraphAxis axis = base.graph.Axes.GetAxis(PlotAxisID.ZAxis);
                        axis.TitleFontFamily = new FontFamily(fsetting.FontFamilyName + " " + str);
                        axis.SetVisualElementColour(PlotAxisVisualElements.Title, fsetting.Colour);
                        break;
                    }
                    case FontObjId.Legend:
                        base.graph.LegendFontFamily = new FontFamily(fsetting.FontFamilyName + " " + str);
                        base.graph.LegendPointSize = fsetting.Size;
                        base.graph.LegendColour = fsetting.Colour;
                        break;

                    case FontObjId.XScales:
                    {
                        IGraphAxis axis = base.graph.Axes.GetAxis(PlotAxisID.XAxis);
                        axis.LabelFontFamily = new FontFamily(fsetting.FontFamilyName + " " + str);
                        axis.SetVisualElementColour(PlotAxisVisualElements.Markings, fsetting.Colour);
                        break;
                    }
                    case FontObjId.YScales:
                    {
                        IGraphAxis axis = base.graph.Axes.GetAxis(PlotAxisID.YAxis);
                        axis.LabelFontFamily = new FontFamily(fsetting.FontFamilyName + " " + str);
                        axis.SetVisualElementColour(PlotAxisVisualElements.Markings, fsetting.Colour);
                        break;
                    }
                    case FontObjId.Y2Scales:
                    {
                        IGraphAxis axis = base.graph.Axes.GetAxis(PlotAxisID.Y2Axis);
                        axis.LabelFontFamily = new FontFamily(fsetting.FontFamilyName + " " + str);
                        axis.SetVisualElementColour(PlotAxisVisualElements.Markings, fsetting.Colour);
                        break;
                    }
                    case FontObjId.ZScales:
                    {
                        IGraphAxis axis = base.graph.Axes.GetAxis(PlotAxisID.ZAxis);
                        axis.LabelFontFamily = new FontFamily(fsetting.FontFamilyName + " " + str);
                        axis.SetVisualElementColour(PlotAxisVisualElements.Markings, fsetting.Colour);
                        break;
                    }
                }
            }
        }

        public GraphFontSettingPack(PlotWidget userctl) : base(userctl)
        {
        }

        /// <summary>
        /// Selects which font object is parsed and which change flag is checked, so one pack class
        /// can serve several font targets.
        /// </summary>
        public FontObjId fontid { get; set; }

        public Odf2Xaml.FontSetting GraphFontSetting
        {
            get
            {
                if (!this.IsInited)
                {
                    return null;
                }
                // No cache check is made here: each read of the property parses again.
                // DoSetProperty reads it twice, so it parses twice.
                this._GraphFontSetting = base.Parser.Parse(this.ParseId, this.fontid) as Odf2Xaml.FontSetting;
                return this._GraphFontSetting;
            }
        }

        public override bool DoSetProperty()
        {
            if (this.GraphFontSetting != null)
            {
                this.SetFont(this.GraphFontSetting);
            }
            return true;
        }

        /// <summary>
        /// Changes are tracked per ParseId and fontid pair, so each font target reports its own
        /// changes.
        /// </summary>
        protected override bool IsDataChanged
        {
            get
            {
                return base.userctl.Parser.IsDataChanged(this.ParseId, this.fontid);
            }
        }

        protected override string ParseId
        {
            get
            {
                return "FontSetting";
            }
        }

        protected override void DoPlotRefresh()
        {
            base.userctl.PlotWidgetRefresh(PlotWidgetFreshTypes.TwoDimPlotArea, 0);
        }
    }
}
