/*
 * Tests the URI of the server information, first without and then with privateurlinfo.xml beside
 * the program, and the URI of the software list with and without a server URL.
 */
using System.IO;
using Xunit;

namespace SoftwareUpdateUtility.Tests
{
    public class DownloaderURLManagerTests
    {
        [Fact]
        public void ServerInfoUri_UsesPrivateUrlFileWhenPresent()
        {
            DownloaderURLManager manager = new DownloaderURLManager();
            string privateFile = Path.Combine(Common.GetSelfDirectory(), Common.szPrivateUrlXMLFileName);
            // Removing the file first makes the vendor default apply whatever an earlier run left;
            // File.Delete does not throw for a missing file.
            File.Delete(privateFile);

            Assert.EndsWith(".example", manager.GetUriForRequestServerInfo().Host);
            Assert.EndsWith("/" + Common.szSystemInfoXMLFileName, manager.GetUriForRequestServerInfo().AbsolutePath);

            // The test expects this serialized string to replace the default URL, with
            // systeminfo.xml appended straight after its trailing slash.
            File.WriteAllText(privateFile, "<?xml version=\"1.0\"?><string>http://localhost:8000/</string>");
            try
            {
                Assert.Equal("http://localhost:8000/systeminfo.xml", manager.GetUriForRequestServerInfo().ToString());
            }
            finally
            {
                // Removed in finally so that a failed assertion leaves no file that would redirect
                // later runs.
                File.Delete(privateFile);
            }
        }

        [Fact]
        public void SoftwareInfoUri_CarriesTheDate_AndIsNullWithoutUrl()
        {
            DownloaderURLManager manager = new DownloaderURLManager();

            Assert.Equal("http://localhost:8000/softwareinfo.xml?date=20261213000000",
                manager.GetUriForRequestSoftwareInfo("http://localhost:8000/", "20261213000000").ToString());
            // An empty URL gives null rather than throwing.
            Assert.Null(manager.GetUriForRequestSoftwareInfo("", "20261213000000"));
        }
    }
}
