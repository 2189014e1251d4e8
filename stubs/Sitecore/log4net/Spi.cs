// Stand-in for the host CMS's log4net.spi: the wrapper that exposes its underlying logger.
namespace log4net.spi
{
    public interface ILoggerWrapper
    {
        ILogger Logger { get; }
    }

    public interface ILogger
    {
    }
}
