// Stand-in for the host CMS's Sitecore.Diagnostics logging: lines go to the console and to a short in-memory list.
using System;
using System.Collections.Generic;
using log4net;
using log4net.spi;

namespace Sitecore.Diagnostics
{
    public static class Log
    {
        private const int MaxLines = 1000;
        private static readonly List<string> lines = new List<string>();

        public static string[] Lines
        {
            get
            {
                lock (lines)
                {
                    return lines.ToArray();
                }
            }
        }

        public static void Info(string message, object owner)
        {
            Write("INFO", Name(owner), message, null);
        }

        public static void Warn(string message, object owner)
        {
            Write("WARN", Name(owner), message, null);
        }

        public static void Error(string message, object owner)
        {
            Write("ERROR", Name(owner), message, null);
        }

        public static void Error(string message, Exception exception, object owner)
        {
            Write("ERROR", Name(owner), message, exception);
        }

        internal static void Write(string level, string logger, object message, Exception exception)
        {
            var line = string.Format("{0:yyyy-MM-dd HH:mm:ss} {1} [{2}] {3}{4}", DateTime.Now, level, logger, message, exception == null ? string.Empty : Environment.NewLine + exception);
            Console.WriteLine(line);
            lock (lines)
            {
                lines.Add(line);
                if (lines.Count > MaxLines)
                {
                    lines.RemoveAt(0);
                }
            }
        }

        private static string Name(object owner)
        {
            return owner == null ? string.Empty : (owner as Type ?? owner.GetType()).FullName;
        }
    }

    public static class LoggerFactory
    {
        public static ILog GetLogger(Type type)
        {
            return new NamedLog(type.FullName);
        }
    }

    internal sealed class NamedLog : ILog, ILoggerWrapper, ILogger
    {
        private readonly string name;

        public NamedLog(string name)
        {
            this.name = name;
        }

        public ILogger Logger
        {
            get { return this; }
        }

        /// <summary>
        /// This and the other Is...Enabled properties are fixed at true in this stub, so every
        /// level is written; log4net answers them from the level configured for the logger.
        /// </summary>
        public bool IsDebugEnabled
        {
            get { return true; }
        }

        public bool IsInfoEnabled
        {
            get { return true; }
        }

        public bool IsWarnEnabled
        {
            get { return true; }
        }

        public bool IsErrorEnabled
        {
            get { return true; }
        }

        public bool IsFatalEnabled
        {
            get { return true; }
        }

        public void Debug(object message)
        {
            Log.Write("DEBUG", this.name, message, null);
        }

        public void Debug(object message, Exception t)
        {
            Log.Write("DEBUG", this.name, message, t);
        }

        public void Info(object message)
        {
            Log.Write("INFO", this.name, message, null);
        }

        public void Info(object message, Exception t)
        {
            Log.Write("INFO", this.name, message, t);
        }

        public void Warn(object message)
        {
            Log.Write("WARN", this.name, message, null);
        }

        public void Warn(object message, Exception t)
        {
            Log.Write("WARN", this.name, message, t);
        }

        public void Error(object message)
        {
            Log.Write("ERROR", this.name, message, null);
        }

        public void Error(object message, Exception t)
        {
            Log.Write("ERROR", this.name, message, t);
        }

        public void Fatal(object message)
        {
            Log.Write("FATAL", this.name, message, null);
        }

        public void Fatal(object message, Exception t)
        {
            Log.Write("FATAL", this.name, message, t);
        }
    }
}
