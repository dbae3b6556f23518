/*
 * Checks that Log4netLogger, set up by the app's config file, writes one line per call to
 * DiagnosisApp.log, with the level given by the category and the priority in brackets.
 */
using System;
using System.IO;
using Prism.Logging;
using QuateRix.Common.Loggers;
using Xunit;

namespace QuateRix.BluetoothLE.DiagnosisApp.Tests
{
    public class LoggerTests
    {
        [Fact]
        public void WritesEachCategoryAtItsLevelToTheFileTheAppConfigNames()
        {
            // The logger reads its settings from the application's config file: run it in a domain that has the app's.
            var folder = AppDomain.CurrentDomain.BaseDirectory;
            var logFile = Path.Combine(folder, "DiagnosisApp.log");
            // Deleted first so the file holds only this run's lines.
            File.Delete(logFile);
            var setup = new AppDomainSetup { ApplicationBase = folder, ConfigurationFile = Path.Combine(folder, "QuateRix.BluetoothLE.DiagnosisApp.exe.config") };
            var domain = AppDomain.CreateDomain("App", null, setup);
            try
            {
                domain.DoCallBack(LogOneOfEachCategory);
            }
            finally
            {
                // Unloaded in finally even when logging throws.
                AppDomain.Unload(domain);
            }

            var lines = File.ReadAllLines(logFile);
            // Category.Exception is written as ERROR, and levels are padded to five characters,
            // hence two spaces after INFO and WARN.
            Assert.Equal(4, lines.Length);
            Assert.Matches(@"DEBUG \[Low\] debug message$", lines[0]);
            Assert.Matches(@"INFO  \[None\] info message$", lines[1]);
            Assert.Matches(@"WARN  \[Medium\] warn message$", lines[2]);
            Assert.Matches(@"ERROR \[High\] exception message$", lines[3]);
        }

        private static void LogOneOfEachCategory()
        {
            // Created inside the new domain, so it reads that domain's config file.
            var logger = new Log4netLogger();
            logger.Log("debug message", Category.Debug, Priority.Low);
            logger.Log("info message", Category.Info, Priority.None);
            logger.Log("warn message", Category.Warn, Priority.Medium);
            logger.Log("exception message", Category.Exception, Priority.High);
        }
    }
}
