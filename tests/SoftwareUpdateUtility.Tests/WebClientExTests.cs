/*
 * Starts a local HttpListener and checks that a WebClientEx request carries the cookies from its
 * CookieContainer. A background task receives one request and returns its Cookie header.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Xunit;

namespace SoftwareUpdateUtility.Tests
{
    public class WebClientExTests
    {
        [Fact]
        public async Task Request_CarriesTheContainersCookies()
        {
            // Binding to port 0 lets the OS pick a free port, which is then released for the
            // HttpListener to use.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            string prefix = "http://localhost:" + port + "/";
            using (HttpListener listener = new HttpListener())
            {
                listener.Prefixes.Add(prefix);
                listener.Start();
                // GetContext blocks, so it runs on a task while the test thread makes the
                // synchronous download.
                Task<string> received = Task.Run(() =>
                {
                    HttpListenerContext context = listener.GetContext();
                    string cookie = context.Request.Headers["Cookie"];
                    // Closing the response ends the request so that DownloadString can return.
                    context.Response.Close();
                    return cookie;
                });

                CookieContainer cookies = new CookieContainer();
                cookies.Add(new Uri(prefix), new Cookie("session", "abc123"));
                using (WebClientEx client = new WebClientEx { CookieContainer = cookies })
                {
                    client.DownloadString(prefix + "systeminfo.xml");
                }

                // The header must hold exactly the one cookie added for the prefix URI.
                Assert.Equal("session=abc123", await received);
            }
        }
    }
}
