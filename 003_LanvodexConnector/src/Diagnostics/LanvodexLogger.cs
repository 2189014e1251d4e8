/*
 * Wraps a log4net logger so every message is written locally and also forwarded to the remote
 * status logger, tagged with the current ThreadContext project id. Each Debug, Info, Warn, Error
 * and Fatal overload writes through the inner log first, then calls Append, which returns at once.
 * The Is*Enabled checks reflect only the inner log, so remote forwarding happens whatever the
 * local level. LanvodexLogger.Log builds a fresh wrapper on every access, but all wrappers share
 * one static remote logger.
 */
using log4net;
using log4net.spi;
using Sitecore.Diagnostics;
using System;
using Lanvodex.Connector.Extensions;
using Lanvodex.Connector.Model;

namespace Lanvodex.Connector.Diagnostics
{
    public class LanvodexLog : ILog, ILoggerWrapper
    {
        private readonly ILog log;
       
        private const string DebugLevel = "DEBUG";
        private const string ErrorLevel = "ERROR";
        private const string InfoLevel = "INFO";
        private const string WarnLevel = "WARN";

        /// <summary>
        /// Shared by every wrapper instance, so the host name and endpoint are set up once per
        /// process.
        /// </summary>
        private static readonly CloudLogger cloudLogger = new CloudLogger();

        public LanvodexLog(ILog log)
        {
            this.log = log;
        }

        public ILogger Logger
        {
            get
            {
                // The cast throws InvalidCastException if the wrapped log does not also implement
                // ILoggerWrapper.
                return ((ILoggerWrapper)log).Logger;
            }
        }

        public void Debug(object message)
        {
            log.Debug(message);
            
            // Called without checking IsDebugEnabled, so debug text is queued for the remote
            // endpoint even when local debug output is off.
            cloudLogger.Append(message, ThreadContext.ProjectId, DebugLevel);
        }

        public void Debug(object message, Exception t)
        {
            log.Debug(message, t);

            cloudLogger.Append(message, ThreadContext.ProjectId, DebugLevel, t);
        }

        public void Info(object message)
        {
            log.Info(message);
           
            cloudLogger.Append(message, ThreadContext.ProjectId, InfoLevel);
        }

        public void Info(object message, Exception t)
        {
            log.Info(message, t);

            cloudLogger.Append(message, ThreadContext.ProjectId, InfoLevel, t);
        }

        public void Warn(object message)
        {
            log.Warn(message);
            
            cloudLogger.Append(message, ThreadContext.ProjectId, WarnLevel);
        }

        public void Warn(object message, Exception t)
        {
            log.Warn(message, t);

            cloudLogger.Append(message, ThreadContext.ProjectId, WarnLevel, t);
        }

        public void Error(object message)
        {
            log.Error(message);
            
            cloudLogger.Append(message, ThreadContext.ProjectId, ErrorLevel);
        }

        public void Error(object message, Exception t)
        {
            log.Error(message, t);

            cloudLogger.Append(message, ThreadContext.ProjectId, ErrorLevel, t);
        }

        public void Fatal(object message)
        {
            log.Fatal(message);
            
            // Fatal messages go out under the ERROR level name because no separate fatal level
            // constant is defined.
            cloudLogger.Append(message, ThreadContext.ProjectId, ErrorLevel);
        }

        public void Fatal(object message, Exception t)
        {
            log.Fatal(message, t);

            cloudLogger.Append(message, ThreadContext.ProjectId, ErrorLevel, t);
        }

        public bool IsDebugEnabled
        {
            get
            {
                return log.IsDebugEnabled;
            }
        }

        public bool IsInfoEnabled
        {
            get
            {
                return log.IsInfoEnabled;
            }
        }

        public bool IsWarnEnabled
        {
            get
            {
                return log.IsWarnEnabled;
            }
        }

        public bool IsErrorEnabled
        {
            get
            {
                return log.IsErrorEnabled;
            }
        }

        public bool IsFatalEnabled
        {
            get
            {
                return log.IsFatalEnabled;
            }
        }
    }

    public static class LanvodexLogger
    {
        public static ILog Log
        {
            get
            {
                ILog log = LogManager.GetLogger("Lanvodex.Connector.Diagnostics.LanvodexLogger");
                // The logger is looked up by name first; Sitecore's LoggerFactory is used for this
                // class's type only when that lookup returns null, and either result is wrapped.
                return log == null ? new LanvodexLog(LoggerFactory.GetLogger(typeof(LanvodexLogger))) : new LanvodexLog(log);
            }
        }
    }
}
