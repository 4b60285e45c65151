/*
 * Sends Prism log calls to log4net, mapping each Category to a log4net level. Setup configures the
 * root logger in code with a size-rolling file appender and an in-memory appender, and must run
 * before messages reach the file. The logger field is static, so every instance writes through one
 * shared log4net logger.
 */
namespace IPhoneRecovery.Infrastructure.Logger
{
    using System;
    using System.Windows;

    using Microsoft.Practices.Composite.Logging;

    public class Log4NetLogger : ILoggerFacade
    {

        private static readonly log4net.ILog logger = log4net.LogManager.GetLogger("IPhoneRecovery Application");

        public void Setup(string file)
        {
            var hierarchy = (log4net.Repository.Hierarchy.Hierarchy)log4net.LogManager.GetRepository();
            var patternLayout = new log4net.Layout.PatternLayout();
            patternLayout.ConversionPattern = @"%date [%thread] %-5level %logger - %message%newline";
            patternLayout.ActivateOptions();
            var rollingFileAppender = new log4net.Appender.RollingFileAppender();
            // AppendToFile false truncates the file each time Setup runs. MinimalLock holds the
            // file only while a write is in progress, so other processes can read it between
            // writes.
            rollingFileAppender.AppendToFile = false;
            rollingFileAppender.LockingModel = new log4net.Appender.FileAppender.MinimalLock();
            rollingFileAppender.File = file;
            rollingFileAppender.Layout = patternLayout;
            // Past 1GB the file rolls over, keeping at most 5 numbered backups; StaticLogFileName
            // keeps the active file at the given name.
            rollingFileAppender.MaxSizeRollBackups = 5;
            rollingFileAppender.MaximumFileSize = "1GB";
            rollingFileAppender.RollingStyle = log4net.Appender.RollingFileAppender.RollingMode.Size;
            rollingFileAppender.StaticLogFileName = true;
            rollingFileAppender.ActivateOptions();
            hierarchy.Root.AddAppender(rollingFileAppender);

            var memoryAppender = new log4net.Appender.MemoryAppender();
            memoryAppender.ActivateOptions();
            hierarchy.Root.AddAppender(memoryAppender);

            // Debug is the lowest of the levels Log uses, so every message passes. Each Setup call
            // adds another pair of appenders, so calling it twice writes each message twice.
            hierarchy.Root.Level = log4net.Core.Level.Debug;
            hierarchy.Configured = true;
        }

        /// <summary>
        /// Priority is ignored. Category.Exception is logged at Error level, and any unlisted
        /// category is logged as Info.
        /// </summary>
        public void Log(string message, Category category, Priority priority)
        {
            switch (category)
            {
                    //"Debug" category
                case Category.Debug:
                    logger.Debug(message);
                    break;

                    //"Error" category
                case Category.Exception:
                    logger.Error(message);
                    break;

                case Category.Warn:
                    logger.Warn(message);
                    break;

                    //"Info" category
                case Category.Info:
                    logger.Info(message);
                    break;
                default:
                    logger.Info(message);
                    break;
            }
        }
    }
}
