namespace Odf2Xaml
{
    /// <summary>
    /// Result of the parser's attribute readers (PlotWidgetParser.AttrToString returns an ErroCode)
    /// </summary>
    public static class ParserResult
    {
        public const ErroCode Success = ErroCode.Success;
    }
}
