// Stand-in for Prism 2 (Microsoft.Practices.Composite.Logging): the logger interface and its enums.
namespace Microsoft.Practices.Composite.Logging
{
    public enum Category
    {
        Debug,
        Exception,
        Info,
        Warn
    }

    public enum Priority
    {
        None,
        High,
        Medium,
        Low
    }

    public interface ILoggerFacade
    {
        void Log(string message, Category category, Priority priority);
    }
}
