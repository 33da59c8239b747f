/*
 * Checks that the history store keeps one entry per app tag, holding the highest version rather
 * than the last one written, and that the saved XML matches. Three updates for a fresh tag arrive
 * out of version order. The test then inspects both the loaded list and the raw file text.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace SoftwareUpdateUtility.Tests
{
    public class HistoryInfoTests
    {
        [Fact]
        public void UpdateHistoryInfo_KeepsNewestVersionPerTag_AndWritesFile()
        {
            DownloaderWorkDir.InitDirectories();
            // A random tag keeps this test's entry apart from any others already in the shared
            // history file.
            string tag = "TEST-" + Guid.NewGuid().ToString("N");

            HistoryInfoUtil.UpdateHistoryInfo(new HistoryInfo(tag, "Test", "1.0", "20260101000000", "test_1.0.zip", "folder"));
            HistoryInfoUtil.UpdateHistoryInfo(new HistoryInfo(tag, "Test", "1.1", "20260102000000", "test_1.1.zip", "folder"));
            // Version 0.9 comes last and carries the newest date, so a pass shows that the version
            // number decides, not call order or date.
            HistoryInfoUtil.UpdateHistoryInfo(new HistoryInfo(tag, "Test", "0.9", "20260103000000", "test_0.9.zip", "folder"));

            HistoryInfo entry = HistoryInfoUtil.GetHistoryInfo().Single(h => h.p_szAppTag == tag);
            Assert.Equal("1.1", entry.p_szVersionNumber);
            Assert.Equal("test_1.1.zip", entry.p_szFileName);

            string xml = File.ReadAllText(Path.Combine(DownloaderWorkDir.HistoryInfoDirectory, Common.szHistoryInfoXMLFileName));
            Assert.Contains("<p_szAppTag>" + tag + "</p_szAppTag>", xml);
            Assert.Contains("test_1.1.zip", xml);
            // The file must not hold the rejected 0.9 entry at all.
            Assert.DoesNotContain("test_0.9.zip", xml);
        }
    }
}
