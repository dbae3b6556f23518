/*
 * Implements Prism's ILoggerFacade over one log4net logger named after this class; each message is
 * prefixed with its Prism priority and sent to the log4net level that matches its category.
 */
using log4net;
using log4net.Config;
using Prism.Logging;

namespace QuateRix.Common.Loggers
{
    /// <summary>Logs through log4net, set up from the log4net section of the application's config file.</summary>
    public class Log4netLogger : ILoggerFacade
    {
        private readonly ILog log;

        public Log4netLogger()
        {
            XmlConfigurator.Configure();
            log = LogManager.GetLogger(typeof(Log4netLogger));
        }

        public void Log(string message, Category category, Priority priority)
        {
            // For example, Priority.High with the message "Started" gives "[High] Started".
            var line = $"[{priority}] {message}";
            switch (category)
            {
                case Category.Debug:
                    log.Debug(line);
                    break;
                case Category.Info:
                    log.Info(line);
                    break;
                case Category.Warn:
                    log.Warn(line);
                    break;
                // Category.Exception and any value not matched above go to Error.
                default:
                    log.Error(line);
                    break;
            }
        }
    }
}
