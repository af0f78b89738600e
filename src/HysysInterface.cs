/*
 * Wraps one HYSYS viewable object so form code can read and write values by moniker strings,
 * resolve sub-objects from colon-separated root monikers, list owned children and type or
 * attachment trees, send messages and convert units. Many public members come in pairs: one acts
 * on the stored viewable, and a "WithRoot" twin first resolves a sub-object through GetRoot; both
 * then call a private worker whose name ends in 0. SetInterface supplies the viewable that most
 * members need. Writes through SetData first record the prior value in the static UndoHistory,
 * keyed by viewable handle, so ViewableUndoHistory.Undo can later write that value back with
 * recording suppressed. When no viewable is set, label and child queries fall back to a mock XML
 * document, and label reads can be appended to a debug log document.
 */
using System;
using System.Collections.Generic;
using System.Xml;

using AspenTech.AspenHysys.Infrastructure;
using Unity;

namespace Odf2Xaml
{
    /// Interface with the IHysysViewable defined in Aspen HYSYS 2013.1

    public class HysysInterface
    {
        /// <summary>
        /// Mock data consulted only when the viewable passed to a worker is null; GetLabelData0 and
        /// GetChildren0 read it with XPath queries under a Mockdata root element.
        /// </summary>
        private XmlDocument _xmlDoc = null;
        private IHysysViewable _viewable = null;
        private IUnityContainer _container = null;
        /// <summary>
        /// Non-null only between StartLog and StopLog; its presence is what LogInProgress reports
        /// and what GetLabelData0 checks before calling SaveToLog.
        /// </summary>
        private XmlDocument _debugDoc = null;
        private bool _updatemode = false;
        /// <summary>
        /// Static, so one undo history is shared by every HysysInterface instance; records are kept
        /// apart by viewable handle, not by instance.
        /// </summary>
        private static UndoHistory _UndoList = new UndoHistory();

        public static UndoHistory UndoList
        {
            get { return _UndoList; }
        }

        /// <summary>
        /// When true, SetData writes without pushing an undo record; ViewableUndoHistory.Undo sets
        /// it around its own write so that restoring a value is not recorded as a new change.
        /// </summary>
        private bool _SuppressIsUndoRecord;
        public bool SuppressUndoRecord
        {
            get { return _SuppressIsUndoRecord; }
            set { _SuppressIsUndoRecord = value; }
        }
        
        public HysysInterface() { }

        /// <summary>
        /// Each call starts a new log and discards any log that has not been saved; the root
        /// element carries the model name as an attribute, and SaveToLog appends one Moniker
        /// element per label read.
        /// </summary>
        public void StartLog(string model)
        {
            _debugDoc = new XmlDocument();
            _debugDoc.LoadXml("<Root></Root>");
            XmlAttribute attr = _debugDoc.CreateAttribute("model");
            attr.Value = model;
            _debugDoc.DocumentElement.Attributes.Append(attr);
        }

        /// <summary>
        /// Saving only when a log exists turns a StopLog without a matching StartLog into a no-op;
        /// the document is dropped in both cases, which ends logging.
        /// </summary>
        public void StopLog(string filename)
        {
            if (_debugDoc != null)
            {
                _debugDoc.Save(filename);
            }
            _debugDoc = null;
        }

        public bool LogInProgress()
        {
            return (_debugDoc != null);
        }

        public void UpdateMode(bool mode)
        {
            _updatemode = mode;
        }

        public void SetInterface(IHysysViewable viewable)
        {
            _viewable = viewable;
        }

        /// <summary>
        /// UndoHistory.AddRecord uses a null result here to skip recording.
        /// </summary>
        public IHysysViewable GetInterface()
        {
            return _viewable;
        }

        /// <summary>
        /// Returns 0 when no viewable is set; UndoHistory uses the returned value as its dictionary
        /// key, so one undo stack exists per handle.
        /// </summary>
        public long GetInterfaceHandle()
        {
            if (_viewable != null)
                return _viewable.ViewableHandle();
            else
                return 0;
        }

        public void SetContainer(IUnityContainer container)
        {
            _container = container;
        }

        public IUnityContainer GetContainer()
        {
            return _container;
        }

        /// <summary>
        /// The mock document is read only on paths where the viewable is null, so it has no effect
        /// once a real viewable resolves.
        /// </summary>
        public void SetMockData(XmlDocument doc)
        {
            _xmlDoc = doc;
        }

        /// <summary>
        /// strViewOnly is a text flag: only the exact string "True" turns view-only on, while null,
        /// "true" or any other text passes false.
        /// </summary>
        public string GetData(ViewableReqType type, string moniker, string varTypeMon = null, string dataFormat = null, string unitTypeMon = null, string fixedUnit = null, string unitsysMon = null, string strViewOnly = null)
        {
            return GetData0(_viewable, type, moniker, varTypeMon, dataFormat, unitTypeMon, fixedUnit, unitsysMon, strViewOnly == "True");
        }

        /// <summary>
        /// Walks a colon-separated path one segment at a time, attaching each segment to the object
        /// found so far, starting from the stored viewable. Empty segments are skipped, so ":A::B"
        /// resolves like "A:B". Example: "Feed:Stream" first attaches "Feed" to the stored viewable
        /// and then "Stream" to that result. A moniker with no colon is attached in a single step.
        /// </summary>
        public IHysysViewable GetRoot(string rootmoniker)
        {
            IHysysViewable viewable;

            if (rootmoniker.Contains(":"))
            {
                viewable = _viewable;
                string[] parts = rootmoniker.Split(new char[] { ':' });
                for (int i = 0; i < parts.Length; i++)
                {
                    // Once a lookup returns null, later segments are skipped and null is returned
                    // for the whole path.
                    if (parts[i] != "" && viewable != null)
                    {
                        viewable = viewable.GetAttachedObject(parts[i], false);
                    }
                }
            }
            else
            {
                viewable = _viewable.GetAttachedObject(rootmoniker, false);
            }

            return viewable;
        }

        /// <summary>
        /// Resolves the root object through GetRoot, then follows the same read path as GetData.
        /// </summary>
        public string GetDataWithRoot(string rootmoniker, ViewableReqType type, string moniker, string varTypeMon = null, string dataFormat = null, string unitTypeMon = null, string fixedUnit = null, string unitsysMon = null, string strViewOnly = null)
        {
            return GetData0(GetRoot(rootmoniker), type, moniker, varTypeMon, dataFormat, unitTypeMon, fixedUnit, unitsysMon, strViewOnly == "True");
        }

        /*
            Delegate function to get data between string value and viewable value.
        */
        private string GetData0(IHysysViewable viewable, ViewableReqType type, string moniker, string varTypeMon, string dataFormat, string unitTypeMon, string fixedUnit, string unitsysMon, bool bViewOnly)
        {
            string value = null;
            // The default request type means the caller gave no type: ValueBasic is tried first,
            // then GivenString, then the default type itself, stopping at the first non-null
            // reply. These fallback calls pass null for every format and unit argument and false
            // for view-only, so those arguments take effect only when a type is given explicitly.
            if (type == default(ViewableReqType))
            {
                value = viewable.GetValue(moniker, ViewableReqType.ValueBasic, null, null, null, null, null, false);
                if (value == null)
                {
                    value = viewable.GetValue(moniker, ViewableReqType.GivenString, null, null, null, null, null, false);
                }
                if (value == null)
                {
                    value = viewable.GetValue(moniker, default(ViewableReqType), null, null, null, null, null, false);
                }
            }
            else
            {
                value = viewable.GetValue(moniker, type, varTypeMon, dataFormat, unitTypeMon, fixedUnit, unitsysMon, bViewOnly);
            }

            return value;
        }

        /*
            Get data of label moniker, 
            cases:
            1. Get value by given key.
            2. Get all variable values.
            3. Get value by first dimension
        */
        public string GetLabelData(string labelmoniker, string datamoniker, int dimsize)
        {
            return GetLabelData0(_viewable, labelmoniker, datamoniker, dimsize);
        }
        // This companion method is used for update the labels associated with font monikers.
        public string GetLabelFontData(string labelfontmoniker, int dimsize)
        {
            // The dimension size is passed to the viewable as its decimal text, e.g. 3 becomes
            // "3".
            return _viewable.GetLabelFontData(labelfontmoniker, dimsize.ToString());
        }

        public string GetLabelDataWithRoot(string rootmoniker, string labelmoniker, string datamoniker, int dimsize)
        {
            return GetLabelData0(GetRoot(rootmoniker), labelmoniker, datamoniker, dimsize);
        }

        /// <summary>
        /// With a null data moniker the label's values for the known dimension size are requested;
        /// otherwise the text values for that data moniker. Any exception from the viewable is
        /// swallowed and leaves the result null. The mock fallback is keyed by the label moniker
        /// alone, so datamoniker and dimsize do not change the mock result.
        /// </summary>
        private string GetLabelData0(IHysysViewable viewable, string labelmoniker, string datamoniker, int dimsize)
        {
            string data = null;

            if (viewable != null)
            {
                try
                {
                    if (datamoniker == null)
                    {
                        data = viewable.GetLabelMonikerKnownDimValues(labelmoniker, dimsize.ToString());
                    }
                    else
                    {
                        data = viewable.GetLabelMonikerTextValues(labelmoniker, datamoniker);
                    }
                }
                catch
                {
                }
            }
            else if (_xmlDoc != null)
            {
                // Finds the Moniker element whose name attribute equals the label moniker;
                // InnerXml returns its child markup as it stands, not only the text.
                XmlNode node = _xmlDoc.SelectSingleNode("/Mockdata/Moniker[@name='" + labelmoniker + "']");
                if (node != null)
                {
                    data = node.InnerXml;
                }
            }

            // The read is logged with type 0 even when data is null, in which case SaveToLog
            // writes an empty element.
            if (_debugDoc != null)
            {
                SaveToLog(labelmoniker, 0, data);
            }

            return data;
        }

        /// <summary>
        /// A null root moniker reads from the stored viewable; a root that does not resolve yields
        /// an empty string rather than null.
        /// </summary>
        public string GetOptListByMonikerWithRoot(string rootmoniker, string moniker, string indics, ViewableReqType reqtype)
        {
            string opts = "";

            if (rootmoniker != null)
            {
                IHysysViewable viewable = GetRoot(rootmoniker);
                if (viewable != null)
                {
                    opts = viewable.GetOptListByMoniker(moniker, null, reqtype);
                }
            }
            else
            {
                opts = _viewable.GetOptListByMoniker(moniker, null, reqtype);
            }

            return opts;
        }

        /// <summary>
        /// Does nothing, and records no undo entry, when no viewable is set. The undo record is
        /// added before SetValue because AddRecord reads the current value through GetData; in the
        /// reverse order it would capture the new value, find it equal to the data, and keep no
        /// record. Bounds checks stay enabled.
        /// </summary>
        public void SetData(ViewableReqType type, string moniker, string data, string varTypeMon = null, string unitTypeMon = null, string fixedUnit = null, string unitsysMon = null)
        {
            if (_viewable != null)
            {
                if (!SuppressUndoRecord)
                {
                    UndoList.AddRecord(this,
                                        type,
                                        moniker,
                                        varTypeMon,
                                        unitTypeMon,
                                        fixedUnit,
                                        unitsysMon,
                                        data);
                }
                _viewable.SetValue(moniker, data, type, ViewableDisableBoundsCheck.None, varTypeMon, unitTypeMon, fixedUnit, unitsysMon);
            }
        }

        public void SetDataWithRoot(string rootmoniker, ViewableReqType type, string moniker, string data, string varTypeMon = null, string unitTypeMon = null, string fixedUnit = null, string unitsysMon = null)
        {
            // Unlike the other WithRoot members, this does not resolve the root object: root and
            // moniker are joined into one moniker and written through the stored viewable, which
            // also keeps undo recording.
            SetData(type, FormBuilder.ConcatenateMonikers(rootmoniker, moniker), data, varTypeMon, unitTypeMon, fixedUnit, unitsysMon);
        }

        /// <summary>
        /// Picks the target as GetOptListByMonikerWithRoot does, writes only for the ValueBasic and
        /// UnitVariableValue request types, always sends the write as ValueBasic and makes no undo
        /// record. The text "High", "Low" or "Both" selects which bounds flags are set; null or any
        /// other text leaves the mask at None.
        /// </summary>
        public void SetDataWithoutBoundCheck(string rootmoniker, ViewableReqType type, string moniker, string data, string disableboundcheck,
            string varTypeMon = null, string unitTypeMon = null, string fixedUnit = null, string unitsysMon = null)
        {
            IHysysViewable viewable;
            if (rootmoniker != null)
            {
                viewable = GetRoot(rootmoniker);
            }
            else
            {
                viewable = _viewable;
            }
            if (viewable != null)
            {
                //Really strictly, only analysis types REAL, INT can be used for validation
                // however we are led to believe Aspen will safely ignore if set to other types such as ENUM.
                // Thus we should be prepared for arbitrary logic breakages if things go wrong. 
                if (type == ViewableReqType.ValueBasic || type == ViewableReqType.UnitVariableValue)
                {
                    ViewableDisableBoundsCheck disable_bounds_mask = ViewableDisableBoundsCheck.None;
                    if (disableboundcheck == "High")
                    {
                        disable_bounds_mask = ViewableDisableBoundsCheck.CheckUpperBound;
                    }
                    else if (disableboundcheck == "Low")
                    {
                        disable_bounds_mask = ViewableDisableBoundsCheck.CheckLowerBound;
                    }
                    else if (disableboundcheck == "Both")
                    {
                        // The two flags are OR-ed together, so the enum is used as a bit mask and
                        // both bounds are set in one value.
                        disable_bounds_mask = ViewableDisableBoundsCheck.CheckUpperBound | ViewableDisableBoundsCheck.CheckLowerBound;
                    }
                    viewable.SetValue(moniker, data, ViewableReqType.ValueBasic, disable_bounds_mask, varTypeMon, unitTypeMon, fixedUnit, unitsysMon);
                }
            }
        }

        public void SendMessage(string source)
        {
            SendMessage0(_viewable, source);
        }

        public void SendMessageWithRoot(string rootmoniker, string source)
        {
            SendMessage0(GetRoot(rootmoniker), source);
        }

        /// <summary>
        /// Source is a semicolon-separated list of "field:message" items. The text before the first
        /// colon becomes the field only when that colon sits at index 2 or later; a colon at index
        /// 0 or 1, or no colon at all (IndexOf gives -1, so Substring(0) keeps the whole item),
        /// leaves the field null. Empty messages are skipped and one leading caret is removed.
        /// Example: "Btn:^Run;Go" sends ("Btn", "Run") and then (null, "Go").
        /// </summary>
        private void SendMessage0(IHysysViewable viewable, string source)
        {
            string[] items = source.Split(new char[] { ';' });
            for (int i = 0; i < items.Length; i++)
            {
                int index = items[i].IndexOf(':');
                string field = null;
                if (index > 1)
                {
                    field = items[i].Substring(0, index);
                }
                string message = items[i].Substring(index + 1);
                if (message.Length == 0)
                {
                    continue;
                }
                if (message[0] == '^')
                {
                    message = message.Substring(1);
                }
                if (viewable != null)
                    viewable.SendMessage(field, message);
            }
        }

        public void SendPlotMessage(string moniker, string message)
        {
            _viewable.SendPlotMessage(moniker, message);
        }

        public void SendPlotMessageWithRoot(string rootmoniker, string moniker, string message)
        {
            GetRoot(rootmoniker).SendPlotMessage(moniker, message);
        }

        /// <summary>
        /// Without a viewable the input value is returned unchanged.
        /// </summary>
        public double ConvertUnit(string UCT, double value, string OldUnit, string NewUnit)
        {
            if (_viewable != null)
            {
                return _viewable.ConvertUnit(UCT, value, OldUnit, NewUnit);
            }
            return value;
        }

        /// Used to convert units and get the formatted value in the one call.
        /// The call to ConvertUnits(.) emulates pressing the '=' button in the Flowsheet measurements, i.e.
        ///  it uses the default formatting for values of the alternative unit.
        /// This call then achieves more per-measurement fine tuning of the formatting.
        public double ConvertWithUnitAndGetFormat(string UCT, double initalValue, string OldUnit, string NewUnit, out string formattedValue)
        {
            // Without a viewable the caller gets the input value back and an empty formatted
            // string.
            double finalValue = initalValue;
            formattedValue = String.Empty;
            if (_viewable != null)
            {
                finalValue = _viewable.ConvertUnitGetFormat(UCT, initalValue, OldUnit, NewUnit, out formattedValue);
            }

            return finalValue;
        }

        /*
            Get child objects which is given type in owner object
        */
        public string GetChildren(string rootmoniker, string objecttype)
        {
            return GetChildren0(_viewable, rootmoniker, objecttype);
        }

        public string GetChildrenWithRoot(string rootmoniker, string moniker, string objecttype)
        {
            return GetChildren0(GetRoot(rootmoniker), moniker, objecttype);
        }

        /*
            Delegate function to get child objects which is given type in owner object
        */
        private string GetChildren0(IHysysViewable viewable, string rootmoniker, string objecttype)
        {
            // The moniker is attached relative to the viewable passed in, so in the WithRoot form
            // it is looked up under the resolved root rather than under the stored viewable. The
            // mock fallback must match both the moniker and the object type attributes.
            string data = null;
            if (viewable != null)
            {
                IHysysViewable owner_viewable = viewable.GetAttachedObject(rootmoniker, false);
                if (owner_viewable != null)
                {
                    data = owner_viewable.GetOwnedObjects(objecttype);
                }
            }
            else if (_xmlDoc != null)
            {
                string xpath = "/Mockdata/ChildData[@moniker='" + rootmoniker + "' and @objecttype='" + objecttype + "']";
                XmlNode node = _xmlDoc.SelectSingleNode(xpath);
                if (node != null)
                {
                    data = node.InnerXml;
                }
            }
            return data;
        }

        /*
            Get the types in the tracking tree containing the given type
        */
        public string GetTypeTree(string moniker, string objecttype, string iFactId = null)
        {
            return GetTypeTree0(_viewable, moniker, objecttype, iFactId);
        }

        public string GetTypeTreeWithRoot(string rootmoniker, string moniker, string objecttype, string iFactId = null)
        {
            return GetTypeTree0(GetRoot(rootmoniker), moniker, objecttype, iFactId);
        }

        /// <summary>
        /// Returns null when no viewable is given or the moniker cannot be attached; unlike the
        /// label and child queries there is no mock fallback.
        /// </summary>
        private string GetTypeTree0(IHysysViewable viewable, string moniker, string objecttype, string iFactId)
        {
            string data = null;
            if (viewable != null)
            {
                IHysysViewable com_viewable = viewable.GetAttachedObject(moniker, false);
                if (com_viewable != null && com_viewable.ViewableHandle() == 0)
                {
                    //Not smart, sometimes an extra prefix character is required for attaching attachments, 
                    // but sometimes not. Can we tell this the difference between the two from the
                    // viewable that could be used to flag to the caller?
                    com_viewable = viewable.GetAttachedObject(":" + moniker, false);
                }
                if (com_viewable != null)
                {
                    data = com_viewable.GetTypeTree(objecttype, iFactId);
                }
            }

            return data;
        }

        /*
            Get trcking tree, created by Aspen Simplified Data Structure
        */
        public string GetAttachmentTree(string foldermoniker, string levelmoniker, string folderIconMoniker, string levelIconMoniker)
        {
            return GetAttachmentTree0(_viewable, foldermoniker, levelmoniker, folderIconMoniker, levelIconMoniker);
        }

        public string GetAttachmentTreeWithRoot(string rootmoniker, string foldermoniker, string levelmoniker, string folderIconMoniker, string levelIconMoniker)
        {
            return GetAttachmentTree0(GetRoot(rootmoniker), foldermoniker, levelmoniker, folderIconMoniker, levelIconMoniker);
        }

        /// <summary>
        /// Returns null without a viewable; there is no mock fallback for attachment trees.
        /// </summary>
        private string GetAttachmentTree0(IHysysViewable viewable, string foldermoniker, string levelmoniker, string folderIconMoniker, string levelIconMoniker)
        {
            string data = null;
            if (viewable != null)
            {
                data = viewable.GetAttachmentTree(foldermoniker, levelmoniker, folderIconMoniker, levelIconMoniker);
            }

            return data;
        }

        /*
            Get object name in tracking tree, given its handle
        */
        public string GetAttachmentTreeObjectName(string rootmoniker, long handle)
        {
            // Follows the same root selection as GetOptListByMonikerWithRoot, but a root that does
            // not resolve leaves the result null instead of empty.
            string data = null;

            if (rootmoniker != null)
            {
                IHysysViewable viewable = GetRoot(rootmoniker);
                if (viewable != null)
                {
                    data = viewable.AttachedName(handle);
                }
            }
            else
            {
                data = _viewable.AttachedName(handle);
            }

            return data;
        }

        public string GetTypeName(string typehandle)
        {
            string data = null;

            // Returns null without a viewable.
            if (_viewable != null)
            {
                data = _viewable.GetTypeName(typehandle);
            }

            return data;
        }

        /*
            Attach an owned object into the given attachment type
        */
        public void SetChild(string rootmoniker, string trackspecmoniker, string attachmenttype, string child)
        {
            SetChild0(_viewable, rootmoniker, trackspecmoniker, attachmenttype, child);
        }

        public void SetChildWithRoot(string rootmoniker, string moniker, string trackspecmoniker, string attachmenttype, string child)
        {
            SetChild0(GetRoot(rootmoniker), moniker, trackspecmoniker, attachmenttype, child);
        }

        /// <summary>
        /// The event sink holder is passed by reference, so the viewable can replace it; without a
        /// viewable the pointer is left unchanged.
        /// </summary>
        public void SetAXControlInfo(IntPtr iptrDispAx, string UniqueTag, ref IntPtr  iptrEventSinkHolder)
        {
            if (_viewable != null)
            {
                _viewable.SetAXControlInfo(iptrDispAx, UniqueTag, ref iptrEventSinkHolder);
            }
        }

        public void ClearAXControlInfo(IntPtr iptrDispAx, string UniqueTag, ref IntPtr iptrEventSinkHolder)
        {
            if (_viewable != null)
            {
                _viewable.ClearAXControlInfo(iptrDispAx, UniqueTag, ref iptrEventSinkHolder);
            }
        }

        /*
            Delegate function to attach owned object into the given attachment type
        */
        private void SetChild0(IHysysViewable viewable, string rootmoniker, string trackspecmoniker, string attachmenttype, string child)
        {
            // Attaching is a no-op without a viewable: there is no mock path and no undo record
            // for this change.
            if (viewable != null)
            {
                viewable.SetAttachObject(rootmoniker, trackspecmoniker, attachmenttype, child);
            }
        }

        /// <summary>
        /// Callers must make sure a log is open first. Setting InnerXml parses the text as markup,
        /// so the logged data must form a well-formed XML fragment or XmlDocument throws.
        /// </summary>
        private void SaveToLog(string moniker, int type, string text)
        {
            XmlElement e = _debugDoc.CreateElement("Moniker");
            XmlAttribute attr = _debugDoc.CreateAttribute("name");
            attr.Value = moniker;
            e.Attributes.Append(attr);
            XmlAttribute attrtype = _debugDoc.CreateAttribute("type");
            attrtype.Value = type.ToString();
            e.Attributes.Append(attrtype);
            if (text != null)
            {
                e.InnerXml = text;
            }
            _debugDoc.DocumentElement.AppendChild(e);
        }

        public void SetErrorMsg(string err, params string[] data)
        {
            if (_viewable != null)
            {
                // The extra strings are passed to the viewable as one params array; nothing is
                // shown without a viewable.
                _viewable.DisplayErrorMsg(err, data);
            }
        }

        public string GetFlyByDescription(string moniker, string varTypeMon = null)
        {
            // An empty string, not null, is returned when no viewable is set.
            string flyby = String.Empty;

            if (_viewable != null)
            {
                flyby = _viewable.GetFlyByDescription(moniker, varTypeMon);
            }

            return flyby;
        }

        public int GetEnumStateData(string moniker, string val)
        {
            // Returns 0 when no viewable is set.
            int data = 0;

            if (_viewable != null)
            {
                data = _viewable.GetEnumStateValue(ViewableReqType.EnumeratedStateValue, moniker, val);
            }

            return data;
        }

        public string GetTypePickerAutoScanFactories()
        {
            return _viewable.GetTypePickerAutoScanFactories();
        }

        public bool GetIsRestricted(string moniker)
        {
            return _viewable.GetIsRestricted(moniker);
        }
    }

    #region Utility classes
    // Class definition to holds the Undo history stack for each attached viewable 
    public class UndoHistory : Dictionary<long, ViewableUndoHistory>
    {
        public UndoHistory()
        {
        }

        // Add a record to the stack for the given handle
        public void AddRecord(HysysInterface hsInterface, ViewableReqType type, string moniker, string varTypeMon, string unitTypeMon,
                                string fixedUnit, string unitsysMon, string newValue)
        {
            // Interfaces without a viewable are ignored. One ViewableUndoHistory is created per
            // handle, on first use, and bound to the first HysysInterface seen for that handle;
            // later instances with the same handle push onto that stack, and Undo writes back
            // through the first instance.
            if(hsInterface == null || hsInterface.GetInterface() == null)
            {
                return;
            }
            // Make sure a list exists for the passed in handle
            Int64 handleId = hsInterface.GetInterfaceHandle();
            if (!this.ContainsKey(handleId))
            {
                this.Add( handleId, new ViewableUndoHistory(hsInterface));
            }

            // Add the record to the relevant stack
            base[handleId].AddRecord(type, moniker, varTypeMon, unitTypeMon, fixedUnit, unitsysMon, newValue);
        }

        /// <summary>
        /// An unknown handle makes Undo a no-op. Callers should check CanUndo first, because an
        /// existing but empty stack makes Stack.Pop throw InvalidOperationException.
        /// </summary>
        public void Undo(Int64 handleId)
        {
            if (!this.ContainsKey(handleId))
            {
                return;
            }

            base[handleId].Undo();
        }

        public bool CanUndo(Int64 handleId)
        {
            if(!this.ContainsKey(handleId))
            {
                return false;
            }

            // True only when at least one record waits on the stack for this handle.
            return base[handleId].UndoStack.Count > 0;
        }
    }

    // Class definition to holds the Undo history stack
    public class ViewableUndoHistory
    {
        /// <summary>
        /// The bound interface is used both to read the old value before a change and to write it
        /// back on undo.
        /// </summary>
        private HysysInterface _hsInterface;
        private Stack<DataChangeRecord> _UndoStack = new Stack<DataChangeRecord>();

        public Stack<DataChangeRecord> UndoStack
        {
            get { return _UndoStack; }
        }

        public ViewableUndoHistory(HysysInterface hsInterface)
        {
            _hsInterface = hsInterface;
        }

        public void AddRecord(ViewableReqType type, string moniker, string varTypeMon, string unitTypeMon,
                                string fixedUnit, string unitsysMon, string newValue )
        {
            // The record copies the write's arguments; its Value is filled in only if the record
            // is kept.
            DataChangeRecord record = new DataChangeRecord()
            {
                Type = type,
                FixedUnit = fixedUnit,
                Moniker = moniker,
                UnitSysMon = unitsysMon,
                UnitTypeMon = unitTypeMon,
                VarTypeMon = varTypeMon
            };

            // Go get the relevant value for the data moniker BEFORE we change it
            string value = _hsInterface.GetData(type, moniker, varTypeMon, null, unitTypeMon, fixedUnit, unitsysMon);

            // A null reply means there is nothing to restore, so no record is pushed.
            if (value == null)
            {
                return;
            }

            // Parse the data that hys returns to get the value
            // For some reason we can't replicate the value via an unmanaged GetData from the OdfBridge.exe so just going to do it here instead
            string strValue = null;
            // Each branch pulls a plain value out of the XML reply so it can be passed back to
            // SetValue. The XML branches take the first node matching their XPath under any value
            // element, and malformed XML leaves strValue null, which drops the record.
            switch (type)
            {
                case ViewableReqType.GivenString:
                    try
                    {
                        XmlDocument doc = new XmlDocument();
                        doc.LoadXml(value);
                        XmlNode node = doc.SelectSingleNode("//value/text");
                        if (node != null)
                        {
                            strValue = node.InnerText;
                        }
                    }
                    // Not our problem if it isn't a valid xml
                    catch (XmlException) { }
                    break;
                case ViewableReqType.UnitVariableValue:
                case ViewableReqType.ValueBasic:
                    try
                    {
                        XmlDocument doc = new XmlDocument();
                        doc.LoadXml(value);
                        XmlNode node = doc.SelectSingleNode("//value/float");
                        XmlNode unitNode = doc.SelectSingleNode("//value/Unit");
                        if (node != null)
                        {
                            strValue = node.InnerText;
                        }
                        // The unit text is appended after a space, e.g. float "25" with unit "C"
                        // gives "25 C"; with no float node the result starts with the space, as "
                        // C".
                        if (unitNode != null)
                        {
                            strValue = strValue + " " + unitNode.InnerText;
                        }
                    }
                    // Not our problem if it isn't a valid xml
                    catch (XmlException) { }
                    break;
                case ViewableReqType.OwningObject:
                case ViewableReqType.GenericStack:
                    try
                    {
                        XmlDocument doc = new XmlDocument();
                        doc.LoadXml(value);
                        XmlNode node = doc.SelectSingleNode("//value/attach");
                        if (node != null)
                        {
                            strValue = node.InnerText;
                        }
                    }
                    // Not our problem if it isn't a valid xml
                    catch (XmlException) { }
                    break;
                case ViewableReqType.EnumeratedStateValue:
                    try
                    {
                        XmlDocument doc = new XmlDocument();
                        doc.LoadXml(value);
                        XmlNode node = doc.SelectSingleNode("//value/enum");
                        if (node != null)
                        {
                            strValue = node.InnerText;
                        }
                    }
                    // Not our problem if it isn't a valid xml
                    catch (XmlException) { }
                    break;
                // State information is stored as the raw reply without parsing.
                case ViewableReqType.StateInformation:
                    strValue = value;
                    break;
                // The formatted string types and all other types leave strValue null, so no record
                // is kept for them.
                case ViewableReqType.FormattedValueString:
                    // Not implemented
                    break;
                case ViewableReqType.FormattedUnitString:
                    // Not implemented
                    break;
                default:
                    break;
            }

            // The comparison is an exact string match against the new data, so "25 C" and "25"
            // count as different values.
            if (strValue == null || strValue == newValue)
            {
                // Nothing to undo, so just ignore
                return;
            }

            // Set the value we just got into the record
            record.Value = strValue;

            // Now push the record onto our stack
            UndoStack.Push(record);
        }

        public void Undo()
        {
            DataChangeRecord record = UndoStack.Pop();

            // The suppression flag keeps the restoring SetData from pushing a new record; it is
            // reset to false afterwards rather than to its earlier value.
            _hsInterface.SuppressUndoRecord = true;
            _hsInterface.SetData(record.Type, record.Moniker, record.Value, record.VarTypeMon, record.UnitTypeMon, record.FixedUnit, record.UnitSysMon);
            _hsInterface.SuppressUndoRecord = false;
        }
    }

    /// <summary>
    /// Holds the arguments of one SetData call together with the value read before the change; Undo
    /// passes that Value back as the data argument.
    /// </summary>
    public class DataChangeRecord
    {
        public ViewableReqType Type { get; set; }
        public string Moniker { get; set; }
        public string Value { get; set; }
        public string VarTypeMon { get; set; }
        public string UnitTypeMon { get; set; }
        public string FixedUnit { get; set; }
        public string UnitSysMon { get; set; }
    }
    #endregion
 }
