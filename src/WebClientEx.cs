using System;
using System.Net;

namespace SoftwareUpdateUtility
{
    /// <summary>
    /// WebClient that sends the cookies of CookieContainer with each request.
    /// </summary>
    internal class WebClientEx : WebClient
    {
        /// <summary>Cookies to send; null sends none
        /// </summary>
        public CookieContainer CookieContainer { get; set; }

        protected override WebRequest GetWebRequest(Uri address)
        {
            WebRequest request = base.GetWebRequest(address);
            HttpWebRequest httpRequest = request as HttpWebRequest;
            if (httpRequest != null)
            {
                httpRequest.CookieContainer = CookieContainer;
            }
            return request;
        }
    }
}
