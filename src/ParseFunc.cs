namespace Odf2Xaml
{
    using System;
    using System.Linq;
    using System.Text;
    using System.Xml;

    /// <summary>
    /// ParseFunc
    /// </summary>
    public class ParseFunc
    {
        /// <summary>
        /// delegation Add Graph Text Annotation Item
        /// </summary>
        public delegate void DelegateAddGraphTextAnnotationItem(XmlDocument doc, String xmlpath, TextAnnotationSetting setting);
        /// <summary>
        /// delegation Exchange Selected YAxis
        /// </summary>
        public delegate void DelegateExchangeSelectedYAxis(XmlDocument doc, String xmlpath, int oldindex, int newindex);
        /// <summary>
        /// Signature shared by func and write. DataDesc is passed through so subclasses can keep
        /// one result per key.
        /// </summary>
        public delegate Object DelegateParse(XmlDocument doc, String xmlpath, Object DataDesc);
        /// <summary>
        /// delegation Prop Visible
        /// </summary>
        public delegate void DelegatePorpVisible(XmlDocument doc, String xmlpath, bool visible);
        /// <summary>
        /// delegation setDoubleVal
        /// </summary>
        public delegate void DelegatePropDoubleVal(XmlDocument doc, String xmlpath, double val);
        /// <summary>
        /// delegation Remove Graph Text Annotation Item
        /// </summary>
        public delegate void DelegateRemoveGraphTextAnnotationItem(XmlDocument doc, String xmlpath, TextAnnotationSetting setting);

        public ParseFunc()
        {
            Updated = true;
            // Setting LastParseResult also clears Updated, so Updated is false once this
            // constructor ends.
            LastParseResult = null;
        }

        /// <summary>
        /// xpath
        /// </summary>
        public string xmlpath { get; set; }
        /// <summary>
        /// function
        /// </summary>
        public DelegateParse func { get; set; }
        /// <summary>
        /// write
        /// </summary>
        public DelegateParse write { get; set; }
        /// <summary>
        /// Checks the document and sets Updated when the data has to be parsed again.
        /// </summary>
        /// <param name="doc"></param>
        public virtual void CheckDataChanged(XmlDocument doc)
        {
            // The base version always asks for a reparse. Subclasses narrow this with a hash of
            // the watched node.
            Updated = true;
        }

        /// <summary>
        /// LastParseResult
        /// </summary>
        private Object _lastparseresult;
        public virtual bool Updated { get; protected set; }
        public virtual Object LastParseResult
        {
            get
            {
                return _lastparseresult;
            }
            set
            {
                // Storing any result, even null, marks the parser as up to date.
                _lastparseresult = value;
                Updated = false;
            }
        }
        /// <summary>
        /// The base ignores DataDesc and returns the single last result.
        /// </summary>
        public virtual Object GetLastParseResultByDesc(Object DataDesc)
        {
            return LastParseResult;
        }
        /// <summary>
        /// getSha256
        /// </summary>
        /// <param name="sh256Hash"></param>
        /// <param name="input"></param>
        /// <returns></returns>
        protected String GetSha256Hash(System.Security.Cryptography.SHA256 sh256Hash, String input)
        {
            // Convert the input string to a byte array and compute the hash.
            byte[] data = sh256Hash.ComputeHash(System.Text.Encoding.UTF8.GetBytes(input));

            // Create a new Stringbuilder to collect the bytes
            // and create a string.
            System.Text.StringBuilder sBuilder = new System.Text.StringBuilder();

            // Loop through each byte of the hashed data 
            // and format each one as a hexadecimal string.
            for (int i = 0; i < data.Length; i++)
            {
                // Two lowercase hex digits per byte, so byte 10 becomes "0a" and a 32-byte SHA-256
                // digest gives 64 characters.
                sBuilder.Append(data[i].ToString("x2"));
            }

            // Return the hexadecimal string.
            return sBuilder.ToString();
        }

        /// <summary>
        /// Compares the hash of result with the stored one and stores the new hash when they
        /// differ. A null result counts as changed and leaves the stored hash untouched.
        /// </summary>
        protected bool IsSha256HashUpdated(string result, ref string lastplotdataHashCode)
        {
            if (result != null)
            {
                String plotDataHashCode = "";
                // A new hasher is made for each call and disposed when the call ends.
                using (System.Security.Cryptography.SHA256 sha256Hash = System.Security.Cryptography.SHA256.Create())
                {
                    plotDataHashCode = GetSha256Hash(sha256Hash, result);
                }

                if (String.Compare(plotDataHashCode, lastplotdataHashCode) != 0)
                {
                    lastplotdataHashCode = plotDataHashCode;
                    return true;
                }
                return false;
            }
            return true;
        }

    }
}
