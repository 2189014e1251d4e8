// Stand-in for the host CMS's log4net fork: the log interface and the named-logger lookup.
using System;

namespace log4net
{
    public interface ILog
    {
        bool IsDebugEnabled { get; }

        bool IsInfoEnabled { get; }

        bool IsWarnEnabled { get; }

        bool IsErrorEnabled { get; }

        bool IsFatalEnabled { get; }

        void Debug(object message);

        void Debug(object message, Exception t);

        void Info(object message);

        void Info(object message, Exception t);

        void Warn(object message);

        void Warn(object message, Exception t);

        void Error(object message);

        void Error(object message, Exception t);

        void Fatal(object message);

        void Fatal(object message, Exception t);
    }

    public static class LogManager
    {
        public static ILog GetLogger(string name)
        {
            // A new logger each call; log4net returns the same logger for a given name.
            return new Sitecore.Diagnostics.NamedLog(name);
        }
    }
}
