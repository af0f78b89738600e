// Stand-in for the Aspen HYSYS host program (AspenTech.AspenHysys.Infrastructure): one HYSYS object kept in
// memory, for the example host and the tests. It uses no WPF type, so tests on Linux can use it.
// Values are kept by moniker and request type (what SetValue stores, GetValue hands back), attached objects are
// found by moniker, owned objects are listed by type, and messages sent to the object are recorded.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Security;
using System.Text;

namespace AspenTech.AspenHysys.Infrastructure
{
    /// <summary>A message sent to the object (SendMessage, SendPlotMessage, DisplayErrorMsg, SetAttachObject, ...).</summary>
    public class RecordedMessage
    {
        public RecordedMessage(string kind, string target, string text)
        {
            Kind = kind;
            Target = target;
            Text = text;
        }

        /// <summary>The name of the call that sent it, e.g. "SendMessage".</summary>
        public string Kind { get; private set; }

        /// <summary>The field or moniker it was sent to (may be null).</summary>
        public string Target { get; private set; }

        public string Text { get; private set; }

        public override string ToString()
        {
            return Kind + "(" + Target + "): " + Text;
        }
    }

    public class InMemoryViewable : IHysysViewable
    {
        private static long _lastHandle = 0;

        private readonly long _handle;
        private readonly Dictionary<string, string> _values = new Dictionary<string, string>();
        private readonly Dictionary<string, string> _optLists = new Dictionary<string, string>();
        private readonly Dictionary<string, IHysysViewable> _attached = new Dictionary<string, IHysysViewable>();
        private readonly List<KeyValuePair<string, string>> _owned = new List<KeyValuePair<string, string>>();
        private readonly List<RecordedMessage> _messages = new List<RecordedMessage>();

        public InMemoryViewable()
        {
            _handle = System.Threading.Interlocked.Increment(ref _lastHandle);
        }

        /// <summary>Everything sent to this object, oldest first.</summary>
        public IList<RecordedMessage> Messages
        {
            get { return _messages; }
        }

        /// <summary>Makes <paramref name="viewable"/> reachable by GetAttachedObject(moniker).</summary>
        public void Attach(string moniker, IHysysViewable viewable)
        {
            _attached[moniker] = viewable;
        }

        /// <summary>Adds an owned object, listed by GetOwnedObjects(objecttype).</summary>
        public void AddOwnedObject(string name, string objecttype)
        {
            _owned.Add(new KeyValuePair<string, string>(name, objecttype));
        }

        /// <summary>Sets the option list that GetOptListByMoniker hands back for the moniker.</summary>
        public void SetOptList(string moniker, string optList)
        {
            _optLists[moniker] = optList;
        }

        private static string Key(string moniker, ViewableReqType type)
        {
            return moniker + "\n" + type.ToString();
        }

        public long ViewableHandle()
        {
            return _handle;
        }

        public IHysysViewable GetAttachedObject(string moniker, bool flag)
        {
            IHysysViewable viewable;
            if (moniker != null && _attached.TryGetValue(moniker, out viewable))
                return viewable;
            return null;
        }

        public string GetValue(string moniker, ViewableReqType type, string varTypeMon, string dataFormat, string unitTypeMon, string fixedUnit, string unitsysMon, bool viewOnly)
        {
            string value;
            if (_values.TryGetValue(Key(moniker, type), out value))
                return value;
            return null;
        }

        public void SetValue(string moniker, string data, ViewableReqType type, ViewableDisableBoundsCheck mask, string varTypeMon, string unitTypeMon, string fixedUnit, string unitsysMon)
        {
            _values[Key(moniker, type)] = data;
        }

        public string GetTextValue(string moniker)
        {
            return GetValue(moniker, ViewableReqType.Text, null, null, null, null, null, false);
        }

        public void SetTextValue(string moniker, string value)
        {
            SetValue(moniker, value, ViewableReqType.Text, ViewableDisableBoundsCheck.None, null, null, null, null);
        }

        public double GetRealValue(string moniker)
        {
            double value;
            string text = GetValue(moniker, ViewableReqType.Real, null, null, null, null, null, false);
            if (text != null && double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                return value;
            return HysysAppConstants.FEMPTY;
        }

        public void SetRealValue(string moniker, double value)
        {
            SetValue(moniker, value.ToString("R", CultureInfo.InvariantCulture), ViewableReqType.Real, ViewableDisableBoundsCheck.None, null, null, null, null);
        }

        public string GetDimInfo(string moniker, ViewableReqType type)
        {
            return null;
        }

        public string GetLabelFontData(string labelfontmoniker, string dimsize)
        {
            return null;
        }

        public string GetLabelMonikerKnownDimValues(string labelmoniker, string dimsize)
        {
            return null;
        }

        public string GetLabelMonikerTextValues(string labelmoniker, string datamoniker)
        {
            return null;
        }

        public string GetOptListByMoniker(string moniker, string indices, ViewableReqType type)
        {
            string optList;
            if (moniker != null && _optLists.TryGetValue(moniker, out optList))
                return optList;
            return null;
        }

        public string GetUnitListByMoniker(string moniker, string varTypeMon, string indices, ViewableReqType type)
        {
            return null;
        }

        public void SendMessage(string field, string message)
        {
            _messages.Add(new RecordedMessage("SendMessage", field, message));
        }

        public void SendPlotMessage(string moniker, string message)
        {
            _messages.Add(new RecordedMessage("SendPlotMessage", moniker, message));
        }

        public void DisplayErrorMsg(string err, string[] data)
        {
            string text = (data == null || data.Length == 0) ? err : err + ": " + string.Join(", ", data);
            _messages.Add(new RecordedMessage("DisplayErrorMsg", null, text));
        }

        /// <summary>Knows no unit tables: the value comes back unchanged.</summary>
        public double ConvertUnit(string uct, double value, string oldUnit, string newUnit)
        {
            return value;
        }

        public double ConvertUnitGetFormat(string uct, double value, string oldUnit, string newUnit, out string formattedValue)
        {
            formattedValue = value.ToString(CultureInfo.InvariantCulture);
            return value;
        }

        /// <summary>Lists the owned objects of the type (all of them for null) as
        /// &lt;root&gt;&lt;OptList&gt;&lt;Option value="name"/&gt;...&lt;/OptList&gt;&lt;/root&gt;.</summary>
        public string GetOwnedObjects(string objecttype)
        {
            StringBuilder sb = new StringBuilder("<root><OptList>");
            foreach (KeyValuePair<string, string> owned in _owned)
            {
                if (objecttype == null || owned.Value == objecttype)
                    sb.Append("<Option value=\"").Append(SecurityElement.Escape(owned.Key)).Append("\"/>");
            }
            sb.Append("</OptList></root>");
            return sb.ToString();
        }

        public string GetTypeTree(string objecttype, string iFactId)
        {
            return null;
        }

        public string GetAttachmentTree(string foldermoniker, string levelmoniker, string folderIconMoniker, string levelIconMoniker)
        {
            return null;
        }

        /// <summary>The moniker under which the object with the handle is attached, or null.</summary>
        public string AttachedName(long handle)
        {
            foreach (KeyValuePair<string, IHysysViewable> attached in _attached)
            {
                if (attached.Value != null && attached.Value.ViewableHandle() == handle)
                    return attached.Key;
            }
            return null;
        }

        public string GetTypeName(string typehandle)
        {
            return null;
        }

        public void SetAttachObject(string rootmoniker, string trackspecmoniker, string attachmenttype, string child)
        {
            _messages.Add(new RecordedMessage("SetAttachObject", rootmoniker, trackspecmoniker + ";" + attachmenttype + ";" + child));
        }

        public void SetAXControlInfo(IntPtr dispAx, string uniqueTag, ref IntPtr eventSinkHolder)
        {
            _messages.Add(new RecordedMessage("SetAXControlInfo", uniqueTag, null));
        }

        public void ClearAXControlInfo(IntPtr dispAx, string uniqueTag, ref IntPtr eventSinkHolder)
        {
            _messages.Add(new RecordedMessage("ClearAXControlInfo", uniqueTag, null));
        }

        public string GetFlyByDescription(string moniker, string varTypeMon)
        {
            return string.Empty;
        }

        /// <summary>Holds no enumerations: every state is 0.</summary>
        public int GetEnumStateValue(ViewableReqType type, string moniker, string value)
        {
            return 0;
        }

        public string GetTypePickerAutoScanFactories()
        {
            return string.Empty;
        }

        public bool GetIsRestricted(string moniker)
        {
            return false;
        }
    }
}
