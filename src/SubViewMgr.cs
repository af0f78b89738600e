/*
 * Tracks which of a set of named states one sub-view selector is in, by reading an integer code
 * from the engine through _hysys and mapping it onto an index into state lists. The constructor
 * records the source view managers and their bit masks from an XML node, and Load fills the state
 * name, low-code and high-code arrays and seeds the current values. Until Load has filled those
 * arrays, SetStateFromCode and SetStateFromName leave the state untouched. Retrieve and Update
 * fetch an XML reply for TargetMoniker, ExtractCode turns it into a code, and SetStateFromCode or
 * SetStateFromName picks the state; Update also tells the caller whether the view must be redrawn.
 * PushValue and PopValue temporarily override the state index.
 */
using AspenTech.AspenHysys.Infrastructure;
using System;
using System.Globalization;
using System.Windows.Controls;
using System.Xml;

namespace Odf2Xaml
{
    public class SubViewMgr
    {
        private String _name;
        private String _viewname;
        private String _targetmoniker;
        /// <summary>
        /// Number of filled slots in _sourceviewmgr and _sourceviewstate; the arrays can be longer
        /// because entries naming this manager itself are skipped.
        /// </summary>
        private int _sourceviewcount;
        private String[] _sourceviewmgr;
        /// <summary>
        /// Bit mask for each source view, tested with a bitwise AND in IncludeSourceView.
        /// </summary>
        private long[] _sourceviewstate;
        private String[] _statenames;
        /// <summary>
        /// Low end of each state's code range, at the same index as _statenames.
        /// </summary>
        private long[] _statecodes;
        /// <summary>
        /// Type names from ObjectTypeState entries, at the same index as _statenames; slots for
        /// other entries stay null.
        /// </summary>
        private String[] _typenames;
        /// <summary>
        /// Index of the current state in _statenames; -1 until a state is chosen.
        /// </summary>
        private long _state;
        /// <summary>
        /// High end of each state's code range; -32767 here makes SetStateFromCode treat the range
        /// as having no upper bound.
        /// </summary>
        private long[] _statehighcodes;
        private bool _objectstate;
        private bool _visiblestate;
        /// <summary>
        /// Last code accepted; -99999 means no code has been taken yet.
        /// </summary>
        private long _currentcode;
        private XmlDocument _convDoc;

        private TabControl _hostwidget;     // if this widget is being used in a EditOpWidget environment

        /// <summary>
        /// Value restored by PopValue.
        /// </summary>
        private long _savedcode;
        private bool _pushed;
        /// <summary>
        /// Set from outside; makes the next Update report a change once.
        /// </summary>
        private bool _modified;

        private HysysInterface _hysys;      // just for convenience

        private String _odffilename;

        public enum HelpPanelLevelEnum {
            hplNone,            // don't update the help panel
            hplTabLevel,        // update the help panel at the tab level
            hplPlyLevel         // update the help panel at the ply level
        }

        private HelpPanelLevelEnum _helpPanelLevel;

        public SubViewMgr(String name, String viewname, XmlNode oMgrNode, HysysInterface hysys, String filename)
        {
            _hysys = hysys;
            _name = name;
            _viewname = viewname;
            _odffilename = filename;

            _hostwidget = null;

            _pushed = false;
            _modified = false;

            // Each SourceViewMgr child gives a manager name in v1 and a numeric mask in v2; for
            // names A, this manager, B the arrays get length 3 but the count is 2.
            XmlNodeList ismgrnodes = oMgrNode.SelectNodes("SourceViewMgr");
            _sourceviewcount = 0;
            _helpPanelLevel = HelpPanelLevelEnum.hplNone;
            if (ismgrnodes.Count > 0)
            {
                _sourceviewmgr = new String[ismgrnodes.Count];
                _sourceviewstate = new long[ismgrnodes.Count];
                foreach (XmlNode oMgrNode1 in ismgrnodes)
                {
                    String sname = oMgrNode1.Attributes["v1"].Value;
                    if (sname != name)
                    {
                        long value = 0;
                        // A v2 that does not parse leaves the mask at 0.
                        long.TryParse(oMgrNode1.Attributes["v2"].Value, out value);
                        _sourceviewmgr[_sourceviewcount] = sname;
                        _sourceviewstate[_sourceviewcount] = value;
                        _sourceviewcount++;
                    }
                }
            }
            _state = -1;
            _objectstate = false;
            _visiblestate = false;
            // -99999 marks "no code yet"; Value and CurrentCode report -1 while it stands.
            _currentcode = -99999;
        }

        //
        // Properties
        //
        public String Name
        {
            get { return _name; }
        }

        public bool ObjectState
        {
            get { return _objectstate; }
        }

        public String View
        {
            get { return _viewname; }
        }

        public int SourceViewMgrCount
        {
            get { return _sourceviewcount; }
        }

        public TabControl HostWidget
        {
            set { _hostwidget = value; }
        }

        /// <summary>
        /// The index is not checked against SourceViewMgrCount, so callers must keep it below that
        /// count.
        /// </summary>
        public String SourceViewMgr(int index)
        {
            if (_sourceviewcount == 0)
                return null;
            return _sourceviewmgr[index];
        }

        public long SourceViewState(int index)
        {
            if (_sourceviewcount == 0)
                return 0;
            return _sourceviewstate[index];
        }

        public String TargetMoniker
        {
            get { return _targetmoniker; }
            set { _targetmoniker = value; }
        }

        public HelpPanelLevelEnum HelpPanelLevel
        {
            get { return _helpPanelLevel; }
            set { _helpPanelLevel = value; }
        }

        public long Value
        {
            get
            {
                // Reports -1 until a code has been taken, the manager is in object mode or a value
                // is pushed.
                if (!_objectstate && _currentcode == -99999 && !_pushed) 
                    return -1;
                return _state;
            }
        }

        public long CurrentCode
        {
            get
            {
                if (!_objectstate && _currentcode == -99999 && !_pushed)
                    return -1;
                return _currentcode;
            }
        }

        public bool Modified
        {
            set { _modified = value; }
        }
        //
        // Public methods
        //

        public bool IncludeSourceView(ViewMgr viewmgr, String viewname, int value)
        {
            // Returns true as soon as one entry allows it: for the entry matching viewname, when
            // value is zero or negative or shares no bits with its mask; for other entries, when
            // viewmgr.ToBeExcluded says so. With mask 6, value 1 gives 6&1=0 and returns true,
            // while value 2 gives 2 and that entry does not return.
            for (int i = 0; i < _sourceviewcount; i++)
            {
                if (_sourceviewmgr[i] == viewname)
                {
                    if (value <= 0 || (_sourceviewstate[i] & value) == 0)
                        return true;
                }
                else if (viewmgr.ToBeExcluded(_sourceviewmgr[i], viewname, value))
                    return true;
            }
            return false;
        }

        public void Retrieve( String rootmoniker )
        {
            ViewableReqType type = ViewableReqType.VIEWABLE_GETSTATE;
            // Monikers containing ":Enum." are read as enum states, whose replies can carry an
            // option list.
            if (_targetmoniker.Contains(":Enum."))
                type = ViewableReqType.VIEWABLE_GETSTATEFROMENUM;

            string result;
            // With a root moniker the target is resolved relative to it.
            if (rootmoniker != null)
                result = _hysys.GetDataWithRoot(rootmoniker, type, _targetmoniker, null, null, null, null, null, null);
            else
                result = _hysys.GetData(type, _targetmoniker, null, null, null, null, null, null);
            
            if (result != null)
            {
                bool bEmpty = false;
                long value = ExtractCode(type, result, false, ref bEmpty);
                // In object mode the code is a type value; a code at or past the number of states
                // is turned into a type name by the engine and matched against _typenames.
                if (ObjectState && value >= _statecodes.Length)
                {
                    // in this case, we need to get the text value of the object type because
                    // this may indicate the object is of a different type than which was specified
                    // in the odf file
                    String typename = _hysys.GetTypeName(value.ToString());
                    SetStateFromName(typename);
                    return;
                }
                else
                {
                    // A reply of -32767 forces state 0 only for .edf files and the four named
                    // managers; the code still goes on to SetStateFromCode below.
                    if (value == -32767)
                    {
                        if (_odffilename.ToLower().EndsWith(".edf") || _name == "SepTypeSVM" || _name == "LightEndsAvailableSVM" || _name == "OvhdTypeSVM" || _name == "FeedConvenSVM")
                        {
                            _state = 0;
                            _currentcode = 0;
                        }
                    }

                    // For this moniker an empty reply is still applied, so ExtractCode's 0 selects
                    // the state whose range holds 0.
                    if ( _targetmoniker.ToLower() == "flowsht.200:enum.502" )
                    {
                        bEmpty = false;
                    }
                    if (!bEmpty && value != -99999)
                    {
                        SetStateFromCode(value);
                    }
                }

                // Page-number monikers that still have no code fall back to the first state and
                // its low code.
                if (_targetmoniker == ":PageNumber.0" || _targetmoniker == ":MyPageNo.0")
                {
                    if (_currentcode == -99999)
                    {
                        _state = 0;
                        if (_statecodes != null)
                            _currentcode = _statecodes[0];
                        else
                            _currentcode = 0;
                    }
                }

            }         
        }

        public void ValidState()
        {
            // Reads _statecodes[0], so the arrays must be filled first, as Load does just before
            // calling this; all three fields take the first state's low code.
            _state = _statecodes[0];
            _currentcode = _statecodes[0];
            _savedcode = _statecodes[0];
        }

        public void RetrieveState( long enumcode )
        {
            String targetmoniker = _targetmoniker;      // making a local copy of _targetmoniker because we don't want to change the target moniker.
            // Every "[]" becomes the code, e.g. with code 3 each "[]" turns into "3"; the query is
            // made without a root moniker.
            targetmoniker = targetmoniker.Replace("[]",enumcode.ToString());
            ViewableReqType type = ViewableReqType.VIEWABLE_GETSTATE;
            if (_targetmoniker.StartsWith(":Enum."))
                type = ViewableReqType.VIEWABLE_GETSTATEFROMENUM;

            string result = _hysys.GetData(type, targetmoniker, null, null, null, null, null, null);
            if (result != null)
            {
                bool bEmpty = false;
                long value = ExtractCode(type, result, false, ref bEmpty);
                if (!bEmpty && value != -99999)
                {
                    SetStateFromCode(value);
                }
            }
        }

        /// <summary>
        /// Reads only the first child of the reply's root element. Returns 0 and sets bEmpty for a
        /// null, empty or blank-text reply, and returns -99999 when that element is not int, enum
        /// or float or a float does not parse.
        /// </summary>
        private long ExtractCode( ViewableReqType type, String result, bool bGetState, ref bool bEmpty )
        {
            if (string.IsNullOrEmpty(result))
            {
                bEmpty = true;
                return 0;
            }
            XmlDocument oDoc = new XmlDocument();
            oDoc.LoadXml(result);
            XmlNode firstnode = oDoc.DocumentElement.FirstChild;
            long value = -99999;
            if (firstnode.InnerText == "")
            {
                value = 0;
                bEmpty = true;
            }
            else if( firstnode.Name == "int" || firstnode.Name == "enum" )
            {
                // With an OptList, bGetState turns the reply into the position of the matching
                // Option, otherwise the raw number is kept: options 10, 20, 30 and reply 20 give 1
                // or 20. Every caller in this class passes false.
                if (type == ViewableReqType.VIEWABLE_GETSTATEFROMENUM)
                {
                    XmlNodeList opts = oDoc.SelectNodes("//OptList/Option");
                    value = -1;
                    int i = 0;
                    if (opts.Count == 0)
                    {
                        long.TryParse(firstnode.InnerText, out value);
                    }
                    else
                    {
                        foreach (XmlNode node in opts)
                        {
                            if (node.Attributes["value"].Value == firstnode.InnerText)
                            {
                                if (bGetState)
                                {
                                    value = i;
                                    break;
                                }
                                else
                                {
                                    long.TryParse(firstnode.InnerText, out value);
                                    break;
                                }
                            }
                            i++;
                        }

                        // No matching option leaves -1, so the raw text is parsed instead.
                        if (value < 0)
                        {
                            long.TryParse(firstnode.InnerText, out value);
                        }
                    }
                }
                else
                {
                    // Text that does not parse as an integer yields 0.
                    long.TryParse(firstnode.InnerText, out value);
                }
            }
            else if (firstnode.Name == "float")
            {
                String optext = firstnode.InnerText;
                if (!string.IsNullOrEmpty(optext))
                {
                    // Commas become dots so invariant parsing accepts "2,5".
                    optext = firstnode.InnerText.Replace(',', '.');
                }
                double isetvalue = 0;
                if (double.TryParse(optext, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out isetvalue))
                {
                    // The cast truncates toward zero: 2.9 gives 2 and -2.9 gives -2.
                    value = (long)isetvalue;
                }
            }
            return value;
        }

        public void UpdateHelpPanel()
        {
            if ( Global.helpManager == null )
                return;
            // _state indexes _statenames here, so a real state must be selected, not -1.
            if (_helpPanelLevel == HelpPanelLevelEnum.hplTabLevel)
                Global.helpManager.TabName = _statenames[_state];
            else if (_helpPanelLevel == HelpPanelLevelEnum.hplPlyLevel)
                Global.helpManager.PlyName = _statenames[_state];
        }

        public bool Update(String rootmoniker)
        {
            // Starts from the modified flag so an external change is reported even when the engine
            // value is the same; the flag is cleared on every path.
            bool bViewChanged = _modified;
            // With no target moniker nothing can be read, so only the modified flag decides.
            if (_targetmoniker == null)
            {
                if (_modified)
                {
                    _modified = false;
                    return true; 
                }
                return false;      
            }
            _modified = false;
            ViewableReqType type = ViewableReqType.VIEWABLE_GETSTATE;
            if (_targetmoniker.StartsWith(":Enum."))
                type = ViewableReqType.VIEWABLE_GETSTATEFROMENUM;

            String result = String.Empty;
            if (!string.IsNullOrEmpty(rootmoniker))
                result = _hysys.GetDataWithRoot(rootmoniker, type, _targetmoniker, null, null, null, null, null, null);
            else
                result = _hysys.GetData(type, _targetmoniker, null, null, null, null, null, null);

            if (result != null)
            {
                bool bEmpty = false;
                long value = ExtractCode(type, result, false, ref bEmpty);
                // Kept so that a new code inside the same state still counts as a change.
                long lastsetcode = _currentcode;
                if (ObjectState)
                {
                    // Codes that are negative (other than -32767) or at or past the state count go
                    // through the type-name lookup; codes in range are not applied here, so only
                    // that lookup can change the code.
                    if ((value < 0 && value != -32767) || value >= _statecodes.Length)
                    {
                        String typename = _hysys.GetTypeName(value.ToString());
                        SetStateFromName(typename);
                    }
                    if (lastsetcode != _currentcode)
                    {
                        bViewChanged = true;
                        UpdateHelpPanel();
                    }
                }
                else if (!bEmpty && value != -99999)
                {
                    long oldstate = _state;

                    SetStateFromCode(value);
                    // When the state index changes and the host tab control watches the same
                    // moniker, the raw value goes to it and no redraw is requested; otherwise the
                    // caller is told to redraw. The help panel follows the new state in both
                    // cases.
                    if (_currentcode != -99999 && _state != oldstate)
                    {
                        if (_hostwidget != null && 
                            _hostwidget.TargetMoniker == _targetmoniker )
                             _hostwidget.Update(value);
                        else
                            bViewChanged = true;
                        UpdateHelpPanel();
                    }
                    else if ( lastsetcode != _currentcode )
                    {
                        bViewChanged = true;
                    }
                }
            }

            return bViewChanged;
        }

        public void PushValue(long value)
        {
            // Saves the state index; a second push before a pop overwrites the saved value, so
            // pushes do not nest. While pushed, Value no longer reports -1.
            _savedcode = _state;
            _state = value;
            _pushed = true;
        }

        public void PopValue()
        {
            _pushed = false;
            _state = _savedcode;
        }

        public void Load(XmlNode oRoot)
        {
            // Takes the three kinds of child in document order; with none, the arrays stay null
            // and the manager has no states.
            XmlNodeList oStates = oRoot.SelectNodes("State | ObjectTypeState | VisibleState");
            if (oStates.Count == 0)
                return;
            _statenames = new String[oStates.Count];
            _statecodes = new long[oStates.Count];
            _statehighcodes = new long[oStates.Count];
            int i = 0;
            foreach (XmlNode oStateNode in oStates)
            {
                String s1 = oStateNode.Attributes["v1"].Value;
                _statenames[i] = s1;
                // State and VisibleState carry a low code in v2 and a high code in v3, parsed like
                // ExtractCode's floats and cast to int; one that does not parse stays 0. v2 "1,0"
                // and v3 "5" give the range 1..5.
                if (oStateNode.Name == "State" || oStateNode.Name == "VisibleState")
                {
                    if (oStateNode.Name == "VisibleState")
                        _visiblestate = true;
                    double ivalue = 0;
                    String optext = oStateNode.Attributes["v2"].Value;
                    if (!string.IsNullOrEmpty(optext))
                    {
                        optext = oStateNode.Attributes["v2"].Value.Replace(',', '.');
                    }
                    if (double.TryParse(optext, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out ivalue))
                    {
                        _statecodes[i] = (int)ivalue;
                    }
                    double ivaluehigh = 0;
                    String totext = oStateNode.Attributes["v3"].Value;
                    if (!string.IsNullOrEmpty(totext))
                    {
                        totext = oStateNode.Attributes["v3"].Value.Replace(',', '.');
                    }
                    if (double.TryParse(totext, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out ivaluehigh))
                    {
                        _statehighcodes[i] = (int)ivaluehigh;
                    }
                    i++;
                }
                else if (oStateNode.Name == "ObjectTypeState")
                {
                    // One ObjectTypeState puts the whole manager in object mode; its range is just
                    // its own index, and v2 holds the type name SetStateFromName matches.
                    _objectstate = true;
                    if (_typenames == null)
                    {
                        _typenames = new String[oStates.Count];
                    }
                    _typenames[i] = oStateNode.Attributes["v2"].Value;
                    _statecodes[i] = i;
                    _statehighcodes[i] = i;
                    i++;
                }
            }
            // Seeds state and codes, which also stops Value and CurrentCode from reporting -1.
            ValidState();
        }

        public void SetState(long state)
        {
            // Takes a state index and ignores any index outside the state list.
            if ( _statenames == null )
                return;
            if (state >= 0 && state < _statenames.Length)
            {
                // Lists whose first name is True or False read the index as a boolean and map it
                // to the slot holding that name: with True, False, state 1 selects index 0 and
                // state 0 index 1; with False, True, the index is kept.
                if (_statenames[0] == "True" || _statenames[0] == "False")
                {
                    if ((_statenames[0] == "True" && state == 1) || (_statenames[0] == "False" && state == 0))
                    {
                        _state = 0;
                    }
                    else
                    {
                        _state = 1;
                    }                    
                }
                else
                {
                    _state = state;
                    // Only this manager also sets the code, inverted: state 0 gives code 1, any
                    // other state code 0.
                    if (_name == "PetroleumAssaySVM")
                    {
                        if ( state == 0 )
                            _currentcode = 1;
                        else
                            _currentcode = 0;
                    }
                }
            }
        }  

        public void SetStateFromCode(long code)
        {
            // -99999 is ignored once a code exists; before that it counts as 0.
            if (code == -99999)
            {
                if (_currentcode != -99999)
                    return;
                else
                    code = 0;
            }
            if (_statenames == null)
                return;
            // Picks the first state whose range holds the code. With ranges 0..0 and 1..-32767,
            // code 0 gives state 0 and code 42 gives state 1 because the second range is
            // open-ended.
            for (long i = 0; i < _statecodes.Length; i++)
            {
                if ((_statehighcodes[i] == -32767 && code >= _statecodes[i]) ||
                    (code >= _statecodes[i] && code <= _statehighcodes[i]))
                {
                    _currentcode = code;
                    _state = i;
                    return;
                }
            }
            // A code matching no range leaves state and code as they were, except that this
            // manager keeps the code without a state.
            if (_name == "PropMethodPkgSelectionSVM")
            {
                _currentcode = code;
            }
        }

        public void SetStateFromCode(long code, String rootMoniker)
        {
            long lastcode = _currentcode;
            SetStateFromCode(code);
            // The engine is written only when the code really changed, so selecting the same code
            // sends nothing.
            if (_currentcode != lastcode)
                UpdateEngineWithCurrentState(_currentcode, rootMoniker);
        }

        private void UpdateEngineWithCurrentState( long newCode, String rootMoniker )
        {
            if (!string.IsNullOrEmpty(_targetmoniker))
            {
                ViewableReqType type = ViewableReqType.VIEWABLE_GETSTATE;
                if (_targetmoniker.StartsWith(":Enum."))
                    type = ViewableReqType.VIEWABLE_GETSTATEFROMENUM;
                // Uses the same request type as reading; the rooted call sends _currentcode and
                // the plain one newCode, which are equal when called from the method above.
                if (!string.IsNullOrEmpty(rootMoniker))
                    _hysys.SetDataWithRoot(rootMoniker, type, _targetmoniker, _currentcode.ToString(), null, null, null, null);
                else
                    _hysys.SetData(type, _targetmoniker, newCode.ToString(), null, null, null, null);
            }
        }

        public long GetStateFromCode(long code)
        {
            // Looks a code up without changing any field; -32767 is not open-ended here, and a
            // miss returns 0 just like the first state.
            for (long i = 0; i < _statecodes.Length; i++)
            {
                if (code >= _statecodes[i] && code <= _statehighcodes[i])
                {
                    return i;
                }
            }
            return 0;
        }

        public void SetStateFromName(string name)
        {
            // In object mode a type name selects its position; when it is missing, PropPkgSVM
            // takes the last type and other managers get state -1 with the code unchanged.
            if (ObjectState && _typenames != null)
            {
                for (int i = 0; i < _typenames.Length; i++)
                {
                    if (_typenames[i] == name)
                    {
                        _currentcode = i;
                        _state = i;
                        return;
                    }
                }

                // prop sets created with the Windows UnitSet Wizard are special because you can have unit sets exist in
                // "sticky" state while they are not opened yet!  in this case, we will let the unit set remain in a
                // "sticky" state and it will remain that way until the user selects something from the Property Package combobox!
                if (_name == "PropPkgSVM")
                {
                    _currentcode = _typenames.Length - 1;                    
                    _state = _typenames.Length - 1;
                }
                else
                    _state = -1;
            }
            if (_statenames == null)
                return;
            // Runs after the object-mode search too, so a name missing from _typenames but present
            // in _statenames still selects that index.
            for ( int i = 0; i < _statenames.Length; i++ )
            {
                if ( _statenames[i] == name  )
                {
                    _currentcode = i;
                    _state = i;
                    return;
                }
            }
        }    
    }
}
