/*
 * Wraps WebClient and HttpWebRequest calls for file downloads, form posts, JSON posts and GETs,
 * and makes each request up to twice. The first attempt sets the proxy to null, so the request
 * goes direct. If that throws, most methods log the exception through Logger and repeat the
 * request once with the default proxy. A second failure propagates to the caller. The POST and GET
 * helpers take a CookieContainer by ref, so cookies set by one response are sent on later requests
 * that reuse it.
 */
using System;
using System.Text;
using System.Net;

namespace CoreLibrary
{
    public class NetworkTools
    {
        /// <summary>
        /// Sends and collects cookies through the given container via WebClientEx; the retry reuses
        /// the same container, so cookies received before the failure are kept.
        /// </summary>
        public static void DownloadFile(string url, string filePath, CookieContainer cookies)
        {
            try
            {
                using (WebClientEx wc = new WebClientEx(cookies))
                {
                    // A null proxy sends the request direct; the retry in the catch leaves this
                    // out, so the default proxy applies there.
                    wc.Proxy = null;
                    wc.DownloadFile(url, filePath);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
                using (WebClientEx wc = new WebClientEx(cookies))
                {
                    wc.DownloadFile(url, filePath);
                }
            }
        }

        /// <summary>
        /// Same two-attempt pattern as the cookie overload, but with a plain WebClient and no
        /// cookies.
        /// </summary>
        public static void DownloadFile(string url, string filePath)
        {
            try
            {
                using (var wc = new WebClient())
                {
                    wc.Proxy = null;
                    wc.DownloadFile(url, filePath);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
                using (var wc = new WebClient())
                {
                    wc.DownloadFile(url, filePath);
                }
            }
        }

        /// <summary>
        /// Buffers the whole response body in memory and returns it as a MemoryStream at position
        /// 0; the caller disposes it.
        /// </summary>
        public static System.IO.MemoryStream DownloadStream(string url, string userAgent = null)
        {
            try
            {
                using (var wc = new WebClient())
                {
                    wc.Proxy = null;
                    if (!string.IsNullOrEmpty(userAgent))
                    {
                        // The header is added only for a non-empty userAgent, so null or empty
                        // keeps WebClient's default headers.
                        wc.Headers.Add("user-agent", userAgent);
                    }
                    return new System.IO.MemoryStream(wc.DownloadData(url));
                }
            }
            catch (Exception)
            {
                using (var wc = new WebClient())
                {
                    if (!string.IsNullOrEmpty(userAgent))
                    {
                        wc.Headers.Add("user-agent", userAgent);
                    }
                    return new System.IO.MemoryStream(wc.DownloadData(url));
                }
            }
        }

        public static string DownloadString(string url)
        {
            try
            {
                using (var wc = new WebClient())
                {
                    wc.Proxy = null;
                    return wc.DownloadString(url);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
                using (var wc = new WebClient())
                {
                    return wc.DownloadString(url);
                }
            }
        }

        /// <summary>
        /// Posts form data direct first, then through the default proxy if that throws; cookie may
        /// be null and always comes back holding a container.
        /// </summary>
        public static string HttpPost(string url, string postData, ref CookieContainer cookie, string userAgent = null)
        {
            try
            {
                return HttpPost(url, postData, false, ref cookie, userAgent);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
                return HttpPost(url, postData, true, ref cookie, userAgent);
            }
        }

        private static string HttpPost(string url, string postData, bool useProxy, ref CookieContainer cookie, string userAgent)
        {
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
            // Creating the container here and writing it back through ref turns a caller's null
            // into a reusable container; on the retry, the container made by the first attempt is
            // passed in again.
            if (cookie == null)
            {
                cookie = new CookieContainer();
            }
            req.CookieContainer = cookie;
            if (!useProxy)
            {
                req.Proxy = null;
            }
            if (!string.IsNullOrEmpty(userAgent))
            {
                req.UserAgent = userAgent;
            }

            // ASCII uses one byte per character, so ContentLength equals postData.Length, and
            // characters outside ASCII are sent as '?'.
            byte[] bytes = System.Text.Encoding.ASCII.GetBytes(postData);

            req.Method = "POST";
            req.ContentType = "application/x-www-form-urlencoded";
            req.ContentLength = bytes.Length;

            // The request stream is disposed to finish the body before GetResponse is called.
            using (System.IO.Stream reqStream = req.GetRequestStream())
            {
                reqStream.Write(bytes, 0, bytes.Length);
            }

            string res;
            // StreamReader decodes the body as UTF-8 unless a byte-order mark says otherwise.
            using (HttpWebResponse httpWebResponse = (HttpWebResponse)req.GetResponse())
            {
                using (System.IO.Stream responseReader = httpWebResponse.GetResponseStream())
                {
                    using (System.IO.StreamReader readStream = new System.IO.StreamReader(responseReader))
                    {
                        res = readStream.ReadToEnd();
                    }
                }
            }
            return res;
        }

        /// <summary>
        /// Passes a new empty container on each call, so no cookies are sent and any that are
        /// received are discarded.
        /// </summary>
        public static string HttpPostJson(string url, string jsonData)
        {
            CookieContainer cookie = new CookieContainer();
            return HttpPostJson(url, jsonData, ref cookie);
        }

        /// <summary>
        /// The first failure is not logged; an exception from the retry propagates.
        /// </summary>
        public static string HttpPostJson(string url, string jsonData, ref CookieContainer cookie)
        {
            try
            {
                return HttpPostJson(url, jsonData, false, ref cookie);
            }
            catch (Exception)
            {
                return HttpPostJson(url, jsonData, true, ref cookie);
            }
        }

        private static string HttpPostJson(string url, string jsonData, bool useProxy, ref CookieContainer cookie)
        {
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
            if (cookie == null)
            {
                cookie = new CookieContainer();
            }
            req.CookieContainer = cookie;
            if (!useProxy)
            {
                req.Proxy = null;
            }
            req.Method = "POST";
            // The body is sent with content type text/json and written as UTF-8 by StreamWriter;
            // no ContentLength is set.
            req.ContentType = "text/json";

            using (System.IO.StreamWriter streamWriter = new System.IO.StreamWriter(req.GetRequestStream()))
            {
                streamWriter.Write(jsonData);
                streamWriter.Flush();
                streamWriter.Close();
            }

            HttpWebResponse httpResponse = (HttpWebResponse)req.GetResponse();
            string res;
            using (System.IO.StreamReader streamReader = new System.IO.StreamReader(httpResponse.GetResponseStream()))
            {
                res = streamReader.ReadToEnd();
            }
            return res;
        }

        /// <summary>
        /// Uses the same direct-then-default-proxy retry and ref cookie handling as HttpPost.
        /// </summary>
        public static string HttpGet(string url, ref CookieContainer cookie, string userAgent = null)
        {
            try
            {
                return HttpGet(url, false, ref cookie, userAgent);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
                return HttpGet(url, true, ref cookie, userAgent);
            }
        }

        private static string HttpGet(string url, bool useProxy, ref CookieContainer cookie, string userAgent)
        {
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
            if (!useProxy)
            {
                req.Proxy = null;
            }
            if (cookie == null)
            {
                cookie = new CookieContainer();
            }
            req.CookieContainer = cookie;
            if (!string.IsNullOrEmpty(userAgent))
            {
                req.UserAgent = userAgent;
            }

            string res;
            using (HttpWebResponse httpWebResponse = (HttpWebResponse)req.GetResponse())
            {
                using (System.IO.Stream responseReader = httpWebResponse.GetResponseStream())
                {
                    using (System.IO.StreamReader readStream = new System.IO.StreamReader(responseReader))
                    {
                        res = readStream.ReadToEnd();
                    }
                }
            }
            return res;
        }
    }
}
