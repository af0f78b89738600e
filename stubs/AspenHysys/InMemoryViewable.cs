// Stand-in for the Aspen HYSYS host program (AspenTech.AspenHysys.Infrastructure): one HYSYS object kept in
// memory, for the example host and the tests. It uses no WPF type, so tests on Linux can use it.
// As HYSYS, it holds one value per moniker, which every read of that moniker sees whatever its request type: an XML
// write is kept as written, a plain-text write replaces the text of the held value's element (<float>, <text>,
// <enum>, ...) and its <Unit> when a unit is given, or the text's unit when a number is followed by one. An element moniker
// (X.1, X.1.2) reaches that element of the held array (X.[], X.[].[]); a leading "name:" part reaches the attached
// object of that name (":" the object itself). A Font request gets the text of the held value's element
// (name,size,style); the unit and option list requests get the <UnitList> and <OptList> held. Units convert by
// the factors the host gives; owned objects are listed by type; messages sent are recorded; the object tells its
// listeners (Changed) when a value is set or a message is sent.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Security;
using System.Text;
using System.Xml;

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
        private static readonly Dictionary<long, InMemoryViewable> _byHandle = new Dictionary<long, InMemoryViewable>();

        private readonly long _handle;
        private readonly Dictionary<string, XmlDocument> _values = new Dictionary<string, XmlDocument>();
        private readonly Dictionary<string, double[]> _unitFactors = new Dictionary<string, double[]>();
        private readonly Dictionary<string, IHysysViewable> _attached = new Dictionary<string, IHysysViewable>();
        private readonly List<KeyValuePair<string, string>> _owned = new List<KeyValuePair<string, string>>();
        private readonly List<RecordedMessage> _messages = new List<RecordedMessage>();

        public InMemoryViewable()
        {
            _handle = System.Threading.Interlocked.Increment(ref _lastHandle);
            lock (_byHandle)
                _byHandle[_handle] = this;
        }

        /// <summary>The object with the handle, as the host finds its objects by handle; null for none.</summary>
        public static InMemoryViewable FromHandle(long handle)
        {
            InMemoryViewable viewable;
            lock (_byHandle)
                _byHandle.TryGetValue(handle, out viewable);
            return viewable;
        }

        /// <summary>Raised after a value is set or a message is sent.</summary>
        public event EventHandler Changed;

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

        /// <summary>Gives a unit its conversion: a value in the unit times factor, plus offset, is the value in the
        /// base unit of its kind (the same base for every unit converted into each other).</summary>
        public void SetUnitFactor(string unit, double factor, double offset = 0)
        {
            _unitFactors[unit] = new double[] { factor, offset };
        }

        private void OnChanged()
        {
            if (Changed != null)
                Changed(this, EventArgs.Empty);
        }

        /// <summary>The held value of the moniker; for an element moniker (X.1, X.1.2) held in no value of its own,
        /// that element of the held array (X.[], X.[].[]). Null when there is none.</summary>
        private XmlElement Find(string moniker)
        {
            XmlDocument doc;
            if (_values.TryGetValue(moniker, out doc))
                return doc.DocumentElement;
            string[] parts = moniker.Split('.');
            int index;
            for (int i = parts.Length - 1; i > 0 && int.TryParse(parts[i], out index); i--)
            {
                parts[i] = "[]";
                if (_values.TryGetValue(string.Join(".", parts), out doc))
                {
                    XmlElement value = doc.DocumentElement;
                    string[] indices = moniker.Split('.');
                    for (int j = i; j < indices.Length && value != null; j++)
                        value = (XmlElement)value.SelectSingleNode("array/value[" + (int.Parse(indices[j]) + 1) + "]");
                    return value;
                }
            }
            return null;
        }

        /// <summary>The object that the moniker's leading "name:" part names (this object for a leading ":"), with
        /// the rest of the moniker; null when the moniker has no such part.</summary>
        private IHysysViewable Owner(string moniker, out string rest)
        {
            int colon = moniker.IndexOf(':');
            rest = moniker.Substring(colon + 1);
            if (colon < 0)
                return null;
            return colon == 0 ? this : GetAttachedObject(moniker.Substring(0, colon), false);
        }

        /// <summary>The written data as XML, or null for plain text.</summary>
        private static XmlDocument ParseXml(string data)
        {
            if (data == null || !data.StartsWith("<"))
                return null;
            XmlDocument doc = new XmlDocument();
            try
            {
                doc.LoadXml(data);
            }
            catch (XmlException)
            {
                return null;
            }
            return doc;
        }

        /// <summary>A plot writes back its properties without its curves (PlotWidgetParser.getPlotPropertiesString):
        /// the curves held go into the written properties.</summary>
        private static void KeepCurves(XmlElement held, XmlDocument written)
        {
            XmlNodeList heldSets = held.SelectNodes("plot/PlotData/DataSets");
            XmlNodeList sets = written.SelectNodes("/value/plot/PlotData/DataSets");
            for (int i = 0; i < heldSets.Count && i < sets.Count; i++)
            {
                if (sets[i].SelectSingleNode("DataSet") == null)
                {
                    foreach (XmlNode set in heldSets[i].SelectNodes("DataSet"))
                        sets[i].AppendChild(written.ImportNode(set, true));
                }
            }
            XmlNode points = held.SelectSingleNode("plot/DataLogger/DataPoints");
            XmlNode logger = written.SelectSingleNode("/value/plot/DataLogger");
            if (points != null && logger != null && logger.SelectSingleNode("DataPoints") == null)
                logger.AppendChild(written.ImportNode(points, true));
        }

        /// <summary>Writes data into the held value (null: none held, kept under the moniker).</summary>
        private void Store(string moniker, XmlElement value, string data, ViewableReqType type, string unit)
        {
            XmlDocument written = ParseXml(data);
            if (written != null)
            {
                if (type == ViewableReqType.Plot && value != null)
                    KeepCurves(value, written);
                if (value == null || value == value.OwnerDocument.DocumentElement)
                    _values[moniker] = written;
                else
                    value.ParentNode.ReplaceChild(value.OwnerDocument.ImportNode(written.DocumentElement, true), value);
                return;
            }
            // A number followed by its unit ("101.3 kPa", as UndoHistory keeps a number) gives the number and that
            // unit, whatever unit the write gives, unless the held value is text.
            double number;
            int space = data == null ? -1 : data.IndexOf(' ');
            if (space > 0 && (value == null || value.FirstChild == null || value.FirstChild.Name != "text")
                && double.TryParse(data.Substring(0, space), NumberStyles.Float, CultureInfo.InvariantCulture, out number))
            {
                unit = data.Substring(space + 1).Trim();
                data = data.Substring(0, space);
            }
            if (value == null)
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(double.TryParse(data, NumberStyles.Float, CultureInfo.InvariantCulture, out number) ? "<value><float/></value>" : "<value><text/></value>");
                _values[moniker] = doc;
                value = doc.DocumentElement;
            }
            (value.FirstChild != null ? value.FirstChild : value).InnerText = data;
            if (!string.IsNullOrEmpty(unit))
            {
                XmlNode unitNode = value.SelectSingleNode("Unit");
                if (unitNode == null)
                    unitNode = value.AppendChild(value.OwnerDocument.CreateElement("Unit"));
                unitNode.InnerText = unit;
            }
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
            if (moniker == null)
                return null;
            XmlElement value = Find(moniker);
            if (value != null)
                return type == ViewableReqType.Font ? Text(value) : value.OuterXml;
            string rest;
            IHysysViewable owner = Owner(moniker, out rest);
            return owner != null ? owner.GetValue(rest, type, varTypeMon, dataFormat, unitTypeMon, fixedUnit, unitsysMon, viewOnly) : null;
        }

        /// <summary>fixedUnit is the unit of plain-text data.</summary>
        public void SetValue(string moniker, string data, ViewableReqType type, ViewableDisableBoundsCheck mask, string varTypeMon, string unitTypeMon, string fixedUnit, string unitsysMon)
        {
            string rest = null;
            XmlElement value = Find(moniker);
            IHysysViewable owner = value == null ? Owner(moniker, out rest) : null;
            if (owner != null)
                owner.SetValue(rest, data, type, mask, varTypeMon, unitTypeMon, fixedUnit, unitsysMon);
            else
                Store(moniker, value, data, type, fixedUnit);
            OnChanged();
        }

        /// <summary>The text of the value's element.</summary>
        private static string Text(XmlElement value)
        {
            return value.FirstChild != null ? value.FirstChild.InnerText : value.InnerText;
        }

        /// <summary>The text of the held value's element.</summary>
        public string GetTextValue(string moniker)
        {
            XmlDocument doc = ParseXml(GetValue(moniker, ViewableReqType.Text, null, null, null, null, null, false));
            return doc == null ? null : Text(doc.DocumentElement);
        }

        public void SetTextValue(string moniker, string value)
        {
            SetValue(moniker, value, ViewableReqType.Text, ViewableDisableBoundsCheck.None, null, null, null, null);
        }

        public double GetRealValue(string moniker)
        {
            double value;
            string text = GetTextValue(moniker);
            if (text != null && double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                return value;
            return HysysAppConstants.FEMPTY;
        }

        public void SetRealValue(string moniker, double value)
        {
            SetValue(moniker, value.ToString("R", CultureInfo.InvariantCulture), ViewableReqType.Real, ViewableDisableBoundsCheck.None, null, null, null, null);
        }

        /// <summary>The dimensions of the held array, as &lt;Data&gt;&lt;Dim Low="0" High="n-1"/&gt;...&lt;/Data&gt;
        /// (a second Dim for an array of arrays); null for a value that is no array.</summary>
        public string GetDimInfo(string moniker, ViewableReqType type)
        {
            XmlDocument doc = ParseXml(GetValue(moniker, type, null, null, null, null, null, false));
            if (doc == null)
                return null;
            StringBuilder sb = new StringBuilder();
            for (XmlNode array = doc.DocumentElement.SelectSingleNode("array"); array != null; array = array.SelectSingleNode("value/array"))
                sb.Append("<Dim Low=\"0\" High=\"").Append(array.SelectNodes("value").Count - 1).Append("\"/>");
            return sb.Length == 0 ? null : "<Data>" + sb + "</Data>";
        }

        public string GetLabelFontData(string labelfontmoniker, string dimsize)
        {
            return null;
        }

        /// <summary>The labels held under the label moniker.</summary>
        public string GetLabelMonikerKnownDimValues(string labelmoniker, string dimsize)
        {
            return GetValue(labelmoniker, ViewableReqType.Value, null, null, null, null, null, false);
        }

        /// <summary>The labels held under the label moniker.</summary>
        public string GetLabelMonikerTextValues(string labelmoniker, string datamoniker)
        {
            return GetValue(labelmoniker, ViewableReqType.Value, null, null, null, null, null, false);
        }

        /// <summary>The first list element (e.g. UnitList, OptList) in the value held at the moniker, its "[]" parts filled
        /// in turn with the space-separated indices ("i", "i j"); for no indices, the first one in the held value (the
        /// first element's of an array). Null when there is none.</summary>
        private string HeldList(string moniker, string indices, ViewableReqType type, string list)
        {
            if (moniker == null)
                return null;
            if (indices != null)
            {
                foreach (string index in indices.Split(' '))
                {
                    int at = moniker.IndexOf("[]");
                    if (at >= 0)
                        moniker = moniker.Substring(0, at) + index + moniker.Substring(at + 2);
                }
            }
            XmlDocument doc = ParseXml(GetValue(moniker, type, null, null, null, null, null, false));
            XmlNode node = doc == null ? null : doc.SelectSingleNode("//" + list);
            return node == null ? null : node.OuterXml;
        }

        /// <summary>The option list held in the value (&lt;OptList&gt;&lt;Option value="0"&gt;text&lt;/Option&gt;...&lt;/OptList&gt;).</summary>
        public string GetOptListByMoniker(string moniker, string indices, ViewableReqType type)
        {
            return HeldList(moniker, indices, type, "OptList");
        }

        /// <summary>The unit list held in the value (&lt;UnitList UCT="n"&gt;&lt;Unit&gt;C&lt;/Unit&gt;...&lt;/UnitList&gt;).</summary>
        public string GetUnitListByMoniker(string moniker, string varTypeMon, string indices, ViewableReqType type)
        {
            return HeldList(moniker, indices, type, "UnitList");
        }

        public void SendMessage(string field, string message)
        {
            _messages.Add(new RecordedMessage("SendMessage", field, message));
            OnChanged();
        }

        public void SendPlotMessage(string moniker, string message)
        {
            _messages.Add(new RecordedMessage("SendPlotMessage", moniker, message));
            OnChanged();
        }

        public void DisplayErrorMsg(string err, string[] data)
        {
            string text = (data == null || data.Length == 0) ? err : err + ": " + string.Join(", ", data);
            _messages.Add(new RecordedMessage("DisplayErrorMsg", null, text));
        }

        /// <summary>Converts by the factors given with SetUnitFactor; a unit without one leaves the value unchanged.</summary>
        public double ConvertUnit(string uct, double value, string oldUnit, string newUnit)
        {
            double[] from, to;
            if (oldUnit == null || newUnit == null || !_unitFactors.TryGetValue(oldUnit, out from) || !_unitFactors.TryGetValue(newUnit, out to))
                return value;
            return (value * from[0] + from[1] - to[1]) / to[0];
        }

        public double ConvertUnitGetFormat(string uct, double value, string oldUnit, string newUnit, out string formattedValue)
        {
            double converted = ConvertUnit(uct, value, oldUnit, newUnit);
            formattedValue = converted.ToString(CultureInfo.InvariantCulture);
            return converted;
        }

        /// <summary>Lists the owned objects of the type (all of them for null) as
        /// &lt;root&gt;&lt;OptList&gt;&lt;Option value="name" text="name"/&gt;...&lt;/OptList&gt;&lt;/root&gt;.</summary>
        public string GetOwnedObjects(string objecttype)
        {
            StringBuilder sb = new StringBuilder("<root><OptList>");
            foreach (KeyValuePair<string, string> owned in _owned)
            {
                if (objecttype == null || owned.Value == objecttype)
                    sb.Append("<Option value=\"").Append(SecurityElement.Escape(owned.Key)).Append("\" text=\"").Append(SecurityElement.Escape(owned.Key)).Append("\"/>");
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
