/*
 * Exercises the in-memory logger's level filter, its live file output and its size cap. Each test
 * builds its own logger on the current thread's dispatcher.
 */
using System;
using System.IO;
using System.Windows.Threading;
using Xunit;

namespace SoftwareUpdateUtility.Tests
{
    public class LoggerTests
    {
        [Fact]
        public void Logger_FiltersByLevel_AndWritesLiveLog()
        {
            // With threshold 2, the Verbose entry is dropped and the Warning entry is kept.
            Logger logger = new Logger(Dispatcher.CurrentDispatcher, 2);
            string path = Path.GetTempFileName();
            logger.StartLiveLog(path);

            logger.AddLog(LogLevel.Verbose, "Test", "dropped");
            logger.AddLog(LogLevel.Warning, "Test", "kept");
            logger.StopLiveLog();

            Assert.Equal("kept", Assert.Single(logger.Logs).Message);
            string line = File.ReadAllText(path).TrimEnd();
            File.Delete(path);
            // Each line holds a bracketed timestamp, the level letter (W), the source in brackets,
            // then the message.
            Assert.Matches(@"^\[\d{4}/\d{2}/\d{2} \d{2}:\d{2}:\d{2}\]\[W\]\[Test\] kept$", line);
        }

        [Fact]
        public void Logger_TrimsToFourThousandPastFiveThousand()
        {
            Logger logger = new Logger(Dispatcher.CurrentDispatcher, 0);
            for (int i = 1; i <= 5001; i++)
            {
                logger.AddLog(LogLevel.Debug, "Test", i.ToString());
            }

            Assert.Equal(4000, logger.Logs.Count);
            // 5001 entries pass 5000, so the list is cut to the newest 4000: entries 1002 to 5001
            // remain, and the first is 1002.
            Assert.Equal("1002", logger.Logs[0].Message);
        }
    }
}
