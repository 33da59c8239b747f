/*
 * Loads sample server lists from files and checks what the loaders return. System info fills a
 * single object passed by ref. Software info fills a list, and filter info is read from the same
 * file. A missing file is also covered: an existing list keeps its contents and the filter comes
 * back empty.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace SoftwareUpdateUtility.Tests
{
    /// <summary>
    /// Reads the stand-in server's lists as Downloader reads the downloaded ones.
    /// </summary>
    public class ServerListTests
    {
        /// <summary>
        /// The sample files are read from a "server" folder under the test's base directory.
        /// </summary>
        private static readonly string ServerDirectory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "server");

        [Fact]
        public void SystemInfo_IsRead()
        {
            ServerInfoSystem info = new ServerInfoSystem();
            // The existing object is passed by ref and filled from the file.
            ServerInfoBase.LoadFromFile(ref info, Path.Combine(ServerDirectory, Common.szSystemInfoXMLFileName));

            Assert.Equal("http://localhost:8000/", info.p_szServerUrl);
            Assert.Equal("20261213000000", info.p_szUpdateDate);
            Assert.Equal("20991231235959", info.p_CMessage.p_szEndDate);
        }

        [Fact]
        public void SoftwareInfo_IsReadWithItsFilterInfo()
        {
            string path = Path.Combine(ServerDirectory, Common.szSoftwareInfoXMLFileName);
            List<ServerInfoSoftware> list = new List<ServerInfoSoftware>();
            ServerInfoBase.LoadFromFileAsList(ref list, path);
            FilterInfo filter = FilterInfo.LoadFromFile(path);

            Assert.Equal(new[] { "Application", "Driver", "Manual" }, list.Select(s => s.p_szCategory));
            ServerInfoSoftware viewer = list[0];
            // One product field can name several products, separated by newlines.
            Assert.Equal(new[] { "TD-1000", "TD-2000" }, viewer.p_szProduct.Split('\n'));
            Assert.Equal(188, viewer.FileSize);
            Assert.Equal("78c3c9b6a347b946ed20162b218c4da7", viewer.p_szMD5);
            // The filter lists products from every entry, so MD-500 appears even though the first
            // entry does not name it.
            Assert.Equal(new[] { "TD-1000", "TD-2000", "MD-500" }, filter.GetAllProductName());
        }

        [Fact]
        public void MissingFile_LeavesValuesAsTheyWere()
        {
            // The list starts with one item, so a load that cleared it would fail the Single
            // check.
            List<ServerInfoSoftware> list = new List<ServerInfoSoftware> { new ServerInfoSoftware() };
            ServerInfoBase.LoadFromFileAsList(ref list, Path.Combine(ServerDirectory, "missing.xml"));

            Assert.Single(list);
            // A missing file gives a FilterInfo with an empty SeriesInfo instead of an exception.
            Assert.Empty(FilterInfo.LoadFromFile(Path.Combine(ServerDirectory, "missing.xml")).SeriesInfo);
        }
    }
}
