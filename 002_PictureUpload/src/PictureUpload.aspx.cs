/*
 * Looks up a scanned delivery order and hands the result to the browser through short-lived
 * cookies instead of server controls. Page_Load reads do_id from the query string; when it parses
 * as an integer it stores it as scanUid, calls the Query_DPORDER_Info_By_Scan_DOID SOAP operation
 * at FileUpload.url, strips risky characters from each order's Special field with JsonSecurity and
 * stores the list as JSON in DPorderInfo. Non-numeric IDs, empty replies and exceptions set an
 * errorinfo cookie instead.
 */
using PictureUpload.Model;
using System;
using System.Collections.Generic;
using System.Net;
using System.Text.RegularExpressions;
using System.Web;
using System.Xml;

namespace PictureUpload
{
    public partial class PictureUpload : System.Web.UI.Page
    {
        public string scanUid;

        protected void Page_Load(object sender, EventArgs e)
        {

            // A missing do_id becomes empty and later fails TryParse; " 0123 " trims to "0123" and
            // parses to 123.
            this.scanUid = Request.QueryString["do_id"] ?? string.Empty;
            if (!String.IsNullOrEmpty(this.scanUid))
            {
                this.scanUid = scanUid.Trim();
            }
            if (int.TryParse(this.scanUid, out int doid))
            {
                // Stores the parsed number, so "0123" is saved as "123".
                this.SetCookie("scanUid", doid.ToString());
                string requestXml = string.Format(@"<?xml version=""1.0"" encoding=""utf-8""?>
            <soap:Envelope xmlns:soap=""http://schemas.xmlsoap.org/soap/envelope/""
                          xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance""
                          xmlns:xsd=""http://www.w3.org/2001/XMLSchema"">
              <soap:Body>
                <Query_DPORDER_Info_By_Scan_DOID xmlns=""http://tempuri.org/"">
                  <DO_ID>{0}</DO_ID>
                </Query_DPORDER_Info_By_Scan_DOID>
              </soap:Body>
            </soap:Envelope>", doid);
                using (WebClient client = new WebClient())
                {
                    try
                    {
                        // 设置请求头
                        client.Headers.Add("Content-Type", "text/xml;charset=utf-8");
                        client.Headers.Add("SOAPAction", "http://tempuri.org/IService/Query_DPORDER_Info_By_Scan_DOID");

                        // 发送 SOAP 请求
                        string result = client.UploadString(Model.FileUpload.url, requestXml);


                        if (result != "")
                        {
                            //再把返回结果的xml字符串转换为XML对象
                            XmlDocument xmlDoc = new XmlDocument();
                            xmlDoc.LoadXml(result);
                            XmlNamespaceManager nsmgr = new XmlNamespaceManager(xmlDoc.NameTable);
                            nsmgr.AddNamespace("s", "http://schemas.xmlsoap.org/soap/envelope/");
                            nsmgr.AddNamespace("temp", "http://tempuri.org/");

                            XmlNode resultNode = xmlDoc.SelectSingleNode("/s:Envelope/s:Body/temp:Query_DPORDER_Info_By_Scan_DOIDResponse/temp:Query_DPORDER_Info_By_Scan_DOIDResult", nsmgr);
                            // When this node is absent, no cookie is written at all.
                            if (resultNode != null)
                            {
                                string resultJson = resultNode.InnerText;
                                // The node's text is a JSON array of DPorderInfo; a literal null
                                // leaves the list null and ForEach throws into the catch.
                                List<FileUpload.DPorderInfo> dPorderInfos = Newtonsoft.Json.JsonConvert.DeserializeObject<List<FileUpload.DPorderInfo>>(resultJson);
                                dPorderInfos.ForEach(x =>
                                {
                                    // Only Special is filtered; "A<b>;c" becomes "Abc".
                                    x.Special = JsonSecurity.RemoveDangerousChars(x.Special);   
                                });
                                // Clears an error left by an earlier scan before storing fresh
                                // order data.
                                this.RemoveCookie("errorinfo");
                                this.SetCookie("DPorderInfo", Newtonsoft.Json.JsonConvert.SerializeObject(dPorderInfos));

                            }


                        }
                        else
                        {
                            this.SetCookie("errorinfo", "二维码识别失败！请重新扫描二维码！");
                        }
                    }
                    catch (Exception ex)
                    {
                        this.SetCookie("errorinfo", ex.Message);

                    }
                }
            }
            else
            {
                this.SetCookie("errorinfo", "二维码识别失败！请重新扫描二维码！");
            }

        }
        public void SetCookie(string cookieName, string cookieValue)
        {
            HttpCookie myCookie = new HttpCookie(cookieName);
            // UrlEncode keeps JSON quotes, commas and semicolons from breaking the cookie, so
            // readers must URL-decode it; expiry is five minutes after server time.
            myCookie.Value = HttpUtility.UrlEncode(cookieValue);
            myCookie.Expires = DateTime.Now.AddMinutes(5);
            Response.Cookies.Add(myCookie);
        }

        // 删除 Cookie
        public void RemoveCookie(string cookieName)
        {
            // Response.Cookies[name] creates the cookie in the response if absent, so the past
            // expiry tells the browser to drop it.
            Response.Cookies[cookieName].Expires = DateTime.Now.AddDays(-1); // 设置过期时间为昨天，以删除 Cookie
        }
        /// <summary>
        /// JSON 安全处理类
        /// </summary>
        public static class JsonSecurity
        {
            // 定义危险字符的正则表达式
            private static readonly Regex DangerousPattern =
                new Regex(@"[;<>'""&]", RegexOptions.Compiled);

            /// <summary>
            /// 移除 JSON 字符串中的危险字符
            /// </summary>
            public static string RemoveDangerousChars(string input)
            {
                // Null or empty input is returned unchanged, so a null Special stays null.
                if (string.IsNullOrEmpty(input))
                    return input;

                // 方案1：直接移除危险字符
                return DangerousPattern.Replace(input, "");
            }

            /// <summary>
            /// 将危险字符转换为 Unicode 转义序列
            /// </summary>
            public static string EscapeDangerousChars(string input)
            {
                if (string.IsNullOrEmpty(input))
                    return input;

                // 方案2：转换为 Unicode 转义序列
                return DangerousPattern.Replace(input, m =>
                    $"\\u{((int)m.Value[0]).ToString("X4")}");
            }
        }
    }
}
