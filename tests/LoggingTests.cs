/*
 * Checks that the log4net configuration placed beside the test binaries writes INFO and ERROR
 * entries, including the exception text, to logs/FenroVia.log, and drops DEBUG entries.
 */
using System;
using System.IO;
using log4net;
using log4net.Config;
using Xunit;

namespace FenroVia.Tests
{
    public class LoggingTests
    {
        [Fact]
        public void ShippedConfigWritesInfoAndErrorsIntoLogs()
        {
            // As App does at start.
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            Directory.CreateDirectory(Path.Combine(dir, "logs"));
            XmlConfigurator.Configure(
                new FileInfo(Path.Combine(dir, "log4net.config")));

            var log = LogManager.GetLogger(typeof(LoggingTests));
            // A fresh GUID tags each message, so lines left in the file by earlier runs cannot
            // satisfy the assertions.
            string id = Guid.NewGuid().ToString();
            log.Debug("debug " + id);
            log.Info("Rates " + id);
            log.Error("Failed " + id, new InvalidOperationException("boom " + id));
            // Shutdown flushes and closes the appenders, so the file is complete before it is read
            // below.
            LogManager.Shutdown();

            string text = File.ReadAllText(
                Path.Combine(dir, "logs", "FenroVia.log"));
            Assert.Contains("INFO Rates " + id, text);
            Assert.Contains("ERROR Failed " + id, text);
            Assert.Contains("boom " + id, text);
            Assert.DoesNotContain("debug " + id, text);
        }
    }
}
