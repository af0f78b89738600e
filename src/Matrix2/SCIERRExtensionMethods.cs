/*
 * Turns SCIERR calculation error codes into short tags for display. ERR_NONE gives an empty
 * string. The listed overflow, domain and range errors of math functions give "<NUMERR>", and
 * division by zero gives "<DIV0>". Invalid input, number or parameter gives "<INPERR>", ERR_CIRC
 * gives "<CIRC>", and any other code gives "<ERR>".
 */
namespace Odf2Xaml.Matrix2
{
    static class SCIERRExtensionMethods
    {
        static string INVINPERR = "<INPERR>";
        static string NUMERR = "<NUMERR>";
        static string DIV0ERR = "<DIV0>";
        static string CIRCERR = "<CIRC>";
        static string MISCERR = "<ERR>";

        /// <summary>
        /// For example, ERR_NEGSQRT falls into the shared math group and gives "&lt;NUMERR&gt;".
        /// Any code with no case of its own reaches the default and gives "&lt;ERR&gt;".
        /// </summary>
        public static string GetErrorName(this SCIERR error)
        {
            switch (error)
            {
                case SCIERR.ERR_NONE: return string.Empty;
                case SCIERR.ERR_OVRFLW:
                case SCIERR.ERR_POWDOM:
                case SCIERR.ERR_POWOVRFLW:
                case SCIERR.ERR_RTZERO:
                case SCIERR.ERR_RTDOM:
                case SCIERR.ERR_RTOVRFLW:
                case SCIERR.ERR_FCTOVRFLW:
                case SCIERR.ERR_SINRNG:
                case SCIERR.ERR_COSRNG:
                case SCIERR.ERR_TANRNG:
                case SCIERR.ERR_ASINRNG:
                case SCIERR.ERR_ACOSRNG:
                case SCIERR.ERR_SINHRNG:
                case SCIERR.ERR_COSHRNG:
                case SCIERR.ERR_TANHRNG:
                case SCIERR.ERR_EXPOVRFLW:
                case SCIERR.ERR_ZEROLN:
                case SCIERR.ERR_NEGLN:
                case SCIERR.ERR_ZEROLOG:
                case SCIERR.ERR_NEGLOG:
                case SCIERR.ERR_NEGSQRT:
                case SCIERR.ERR_SQRDOM:
                case SCIERR.ERR_SQROVRFLW: return NUMERR;
                case SCIERR.ERR_DIVBYZERO: return DIV0ERR;
                case SCIERR.ERR_INVINPNUM:
                case SCIERR.ERR_INVINP:
                case SCIERR.ERR_INVPARM: return INVINPERR;
                case SCIERR.ERR_CIRC: return CIRCERR;
                default: return MISCERR;
            }
        }
    }
}
