/*
 * Extends WebClient so that each HTTP request sends cookies from one CookieContainer and each HTTP
 * response adds its cookies back to it. This lets several calls on this client share one session.
 */
using System;
using System.Net;

namespace CoreLibrary
{
    public class WebClientEx : WebClient
    {
        private CookieContainer _container;

        public WebClientEx(CookieContainer container)
        {
            _container = container;
        }

        /// <summary>
        /// Setting this changes the container used by this client's later requests.
        /// </summary>
        public CookieContainer CookieContainer
        {
            get
            {
                return _container;
            }
            set
            {
                _container = value;
            }
        }

        /// <summary>
        /// Requests that are not HttpWebRequest are returned unchanged and carry no cookies.
        /// </summary>
        protected override WebRequest GetWebRequest(Uri address)
        {
            WebRequest r = base.GetWebRequest(address);
            var request = r as HttpWebRequest;
            if (request != null)
            {
                request.CookieContainer = _container;
            }
            return r;
        }

        /// <summary>
        /// The asynchronous and synchronous overrides both store the response cookies before
        /// WebClient reads the body.
        /// </summary>
        protected override WebResponse GetWebResponse(WebRequest request, IAsyncResult result)
        {
            WebResponse response = base.GetWebResponse(request, result);
            ReadCookies(response);
            return response;
        }

        protected override WebResponse GetWebResponse(WebRequest request)
        {
            WebResponse response = base.GetWebResponse(request);
            ReadCookies(response);
            return response;
        }

        private void ReadCookies(WebResponse r)
        {
            var response = r as HttpWebResponse;
            if (response != null)
            {
                CookieCollection cookies = response.Cookies;
                _container.Add(cookies);
            }
        }
    }
}
