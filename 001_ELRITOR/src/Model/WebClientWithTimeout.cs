using System;
using System.Net;

namespace ELRITOR.Model
{
    /// <summary>
    /// WebClient whose requests give up after the given time, so that a missing update server
    /// does not hold up the start page.
    /// </summary>
    public class WebClientWithTimeout : WebClient
    {
        private readonly int timeoutMs;

        public WebClientWithTimeout(int timeoutMs)
        {
            this.timeoutMs = timeoutMs;
        }

        protected override WebRequest GetWebRequest(Uri address)
        {
            WebRequest request = base.GetWebRequest(address);
            request.Timeout = timeoutMs;
            return request;
        }
    }
}
