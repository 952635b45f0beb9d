/*
 * Single HTTP handler behind the upload UI, dispatching on the action parameter to login, picture
 * upload and three lookups, and writing the resulting JSON string as text/plain. Upload saves each
 * posted image under UploadFiles with a name built from the tracking number and a running count,
 * records it through PicUploadBLL, then reports it to the SOAP service at FileUpload.url, stopping
 * at the first failure. Errors use templateError; lookups wrap DataTables in ResponseModel and
 * login uses LoginResponseModel.
 */
using MS.DataAccess;
using Newtonsoft.Json;
using PictureUpload.BLL;
using PictureUpload.Model;
using System;
using System.Data.SqlClient;
using System.IO;
using System.Net;
using System.Security;
using System.Text;
using System.Web;
using System.Xml;

namespace PictureUpload
{
    /// <summary>
    /// UploadHandler 的摘要说明
    /// </summary>
    public class UploadHandler : IHttpHandler
    {
        /// <summary>
        /// Set from the action parameter at the start of each request and echoed into replies;
        /// IsReusable is false, so every request has its own instance and field.
        /// </summary>
        private string action;
        /// <summary>
        /// Doubled braces are literal braces for string.Format and {1} lands inside a JSON string,
        /// so text with quotes must be encoded first; Format(templateError, "upload", "X") gives
        /// {"action":"upload","success":"false","errorinfo":"X","data":[]}.
        /// </summary>
        string templateError = "{{\"action\":\"{0}\",\"success\":\"false\",\"errorinfo\":\"{1}\",\"data\":[]}}";
        /// <summary>
        /// {1} is inserted raw, so it must already be valid JSON, such as [].
        /// </summary>
        string templateOK = "{{\"action\":\"{0}\",\"success\":\"true\",\"errorinfo\":\"\",\"data\":{1} }}";
        /// <summary>
        /// Compared against the lowercased extension without its dot.
        /// </summary>
        string[] imageExtensions = { "jpg", "jpeg", "png", "gif", "bmp", "webp", "heic", "heif" };
        public void ProcessRequest(HttpContext context)
        {
            context.Response.ContentType = "text/plain";//解决乱码

            this.action = context.Request.Params["action"];
            string result = "";

            // Matching is case-sensitive; a missing or unknown action matches no case and the
            // response body is empty.
            switch (this.action)
            {
                case "login":
                    result = this.Login(context);
                    break;
                case "upload":
                    result = this.UploadPicture(context);

                    break;
                case "queryuploadlist":
                    result = this.QueryUploadList(context);

                    break;
                case "queryReceiveStatus":
                    result = this.QueryReceiveStatus(context);

                    break;
                case "queryShipInstruction":
                    result = this.QueryShipInstruction(context);


                    break;

            }
            context.Response.Write(result);

        }

        private string QueryShipInstruction(HttpContext context)
        {
            string scanValue = context.Request.Params["scanValue"];

            // Json.NET writes the DataTable as an array of row objects; a missing scanValue
            // searches for an empty tracking number and gives [].
            var resModel = new FileUpload.ResponseModel() { success = true, data = PicUploadBLL.QueryShipInstruction(scanValue) };
            var result = JsonConvert.SerializeObject(resModel);
            return result;
        }
        private string QueryReceiveStatus(HttpContext context)
        {

            var resModel = new FileUpload.ResponseModel() { success = true, data = PicUploadBLL.QueryReceiveStatus() };
            var result = JsonConvert.SerializeObject(resModel);
            return result;
        }


        /// <summary>
        /// Both fields are checked in turn, so when both are empty the password message, assigned
        /// last, is returned.
        /// </summary>
        private string Login(HttpContext context)
        {
            string result = null;
            FileUpload.LoginResponseModel loginResponse = new FileUpload.LoginResponseModel();
            var userName = context.Request.Params["userName"];
            if (String.IsNullOrEmpty(userName))
            {
                result = string.Format(this.templateError, this.action, "用户名不能为空！");
            }
            var passWord = context.Request.Params["passWord"];
            if (String.IsNullOrEmpty(passWord))
            {
                result = string.Format(this.templateError, this.action, "密码不能为空！");
            }

            if (!String.IsNullOrEmpty(userName) && !String.IsNullOrEmpty(passWord))
            {
                int loginResult = LoginBLL.CheckLoginInfo(userName, passWord);
                // Zero means no match; any positive count, even from duplicate rows, is accepted.
                if (loginResult == 0)
                {
                    loginResponse.action = this.action;
                    loginResponse.success = "false";
                    loginResponse.errorinfo = "账号/密码有误！请检查账号密码";
                }
                else
                {
                    loginResponse.action = this.action;
                    loginResponse.success = "true";
                    loginResponse.data = userName;
                }
                result = JsonConvert.SerializeObject(loginResponse);

            }
            return result;
        }
        private string QueryUploadList(HttpContext context)
        {



            var resModel = new FileUpload.ResponseModel() { success = true, data = PicUploadBLL.QueryUploadList() };
            var result = JsonConvert.SerializeObject(resModel);
            return result;
        }
        private string UploadPicture(HttpContext context)
        {
            string result = "";
            // One log file per day, named with a yyyyMMdd stamp, in the log folder relative to the
            // request; write failures are swallowed by LogExecutionTime.
            string logFilePath = context.Server.MapPath("log\\" + $"performance_log_{DateTime.Now:yyyyMMdd}.txt");
            

            try
            {
                HttpFileCollection files = context.Request.Files;
                if (files.Count == 0)
                {
                    return string.Format(this.templateError, this.action, "请求异常！程序未接收到上传文件！");
                }

                var scanUid = context.Request.Params["scanUid"];
                //savePath 为上传图片的保存位置：
                var savePath = context.Server.MapPath("UploadFiles\\");
                var UploadPhoneNo = context.Request.Params["UploadPhoneNo"];
                var TrackNo = context.Request.Params["TrackNo"];
                var Delivery_ID = context.Request.Params["Delivery_ID"];
                // 获取 User-Agent 并解析浏览器信息
                string userAgent = context.Request.Headers.Get("User-Agent");

               string platform = context.Request.Headers.Get("sec-ch-ua-platform");
                string secChUa = context.Request.Headers.Get("sec-ch-ua");
                // 记录日志
                LogExecutionTime(logFilePath, userAgent,platform,secChUa);


                // 检查路径是否存在 因为路径是服务器的路径无需判断 但此系统是不仅可以在发送执行也可以在接收端执行
                if (!Directory.Exists(savePath))
                {
                    Directory.CreateDirectory(savePath);
                }

                // Convert.ToInt32 turns a missing scanUid into 0 and throws on non-numeric text,
                // which the catch turns into an error reply.
                int sendBackDOID = Convert.ToInt32(scanUid);
                // Counted once before the loop, so files of one request get consecutive numbers
                // after the stored ones.
                int ExistCount = PicUploadBLL.GetUploadedFileCount(scanUid);
                for (int i = 0; i < files.Count; i++)
                {
                    // Text after the last dot, case kept; a name with no dot yields the whole name
                    // and fails the check below, while "IMG.JPG" gives "JPG", which passes as jpg
                    // but is saved with JPG.
                    string extension = files[i].FileName.Substring(files[i].FileName.LastIndexOf('.') + 1); // 获取上传图片类型
                    // With 2 files already stored, TrackNo T100 and a jpg at i = 0 give
                    // T100-3.jpg, the next file T100-4.jpg.
                    string fileName = TrackNo + "-" + (ExistCount + i + 1).ToString() + "." + extension;
                    string filePath = Path.GetFullPath(Path.Combine(savePath, fileName));
                    // The resolved file's folder must be exactly savePath, so a TrackNo holding
                    // separators or .. is rejected; a rejection ends the request with its earlier
                    // files already saved and reported.
                    if (Array.IndexOf(this.imageExtensions, extension.ToLower()) < 0 || !string.Equals(Path.GetDirectoryName(filePath), Path.GetFullPath(savePath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar), StringComparison.OrdinalIgnoreCase))
                    {
                        return string.Format(this.templateError, this.action, "请求异常！上传文件名无效！");
                    }
                    files[i].SaveAs(filePath);

                    // The row is written before the service call, so it stays even when that call
                    // fails.
                    PicUploadBLL.InsertFileInfo(files[i].FileName, fileName, filePath, sendBackDOID);
                   // Address of the file sent to the service; with LocalFilePath unset it is just
                   // the file name.
                   var localPicPath= Model.FileUpload.LocalFilePath + fileName;
                    // Path and Delivery_ID are XML-escaped; a null Delivery_ID escapes to null and
                    // leaves its element empty.
                    string requestxml = string.Format(@"<?xml version=""1.0"" encoding=""utf-8""?>
                                            <soap:Envelope xmlns:soap=""http://schemas.xmlsoap.org/soap/envelope/"">
                                              <soap:Body>
                                                <Upload_Delivery_Receipt_Files xmlns=""http://tempuri.org/"">
                                                  <HR_ID>{0}</HR_ID>
                                                  <Bu_ID>{1}</Bu_ID>
                                                  <DO_ID>{2}</DO_ID>
                                                  <FilePathName>{3}</FilePathName>
                                                  <Delivery_ID>{4}</Delivery_ID>
                                                </Upload_Delivery_Receipt_Files>
                                              </soap:Body>
                                            </soap:Envelope>", FileUpload.UploadAccountID, FileUpload.UploadBuID, sendBackDOID, SecurityElement.Escape(localPicPath), SecurityElement.Escape(Delivery_ID));
                    // XmlHttprequest returns null on success and error JSON otherwise, which is
                    // returned at once and skips the remaining files.
                    result = this.XmlHttprequest("FileUpload", Model.FileUpload.url, requestxml);//上传文件保存到数据库里
                    if (!String.IsNullOrEmpty(result))
                    {
                        return result;
                    }
                }
            }
            catch (Exception ex)
            {
                // JavaScriptStringEncode keeps the exception text valid inside the JSON string.
                result = string.Format(this.templateError, this.action, HttpUtility.JavaScriptStringEncode(ex.Message));
            }
            if (string.IsNullOrEmpty(result))
            {
                result = string.Format(this.templateOK, this.action, "[]");
            }
            return result;
        }


        /// <summary>
        /// Posts the SOAP envelope synchronously by blocking on .Result and reads back the Result
        /// element; returns null when it is "true", otherwise error JSON carrying the given action.
        /// </summary>
        public string XmlHttprequest(string action, string url, string requestxml)
        {
            string responseresult = null;
            using (var client = new System.Net.Http.HttpClient())
            {
                try
                {
                    var content = new System.Net.Http.StringContent(requestxml, Encoding.UTF8, "text/xml"); // XML的MIME类型是text/xml  SOAP通信使用的MIME类型是application/soap+xml

                    content.Headers.Add("SOAPAction", "http://tempuri.org/IService/Upload_Delivery_Receipt_Files");
                    // 发送 POST 请求
                    var response = client.PostAsync(url, content).Result;

                    // 读取响应内容
                    var result = response.Content.ReadAsStringAsync().Result;

                    if (result != "")
                    {
                        //再把返回结果的xml字符串转换为XML对象
                        XmlDocument xmlDoc = new XmlDocument();
                        // A non-XML body makes LoadXml throw, which UploadPicture's catch reports.
                        xmlDoc.LoadXml(result);

                        // 创建命名空间管理器
                        XmlNamespaceManager nsmgr = new XmlNamespaceManager(xmlDoc.NameTable);
                        nsmgr.AddNamespace("s", "http://schemas.xmlsoap.org/soap/envelope/");
                        nsmgr.AddNamespace("temp", "http://tempuri.org/");
                        // Prefix for the data contract namespace that holds the Result element.
                        nsmgr.AddNamespace("a", "http://schemas.datacontract.org/2004/07/");

                        // 使用 SelectSingleNode 方法结合命名空间和 XPath 表达式来提取 Result 的值
                        XmlNode resultNode = xmlDoc.SelectSingleNode("/s:Envelope/s:Body/temp:Upload_Delivery_Receipt_FilesResponse/temp:Upload_Delivery_Receipt_FilesResult/a:Result", nsmgr);

                        // 检查是否找到节点并获取其值
                        string resultValue = resultNode?.InnerText;
                        // Anything but exactly "true" fails, including a missing node; PostAsync
                        // does not throw on a non-success status, so a SOAP fault body arrives
                        // here and is reported with the raw response.
                        if (resultValue != "true")
                        {
                            // The raw XML holds quotes, so it is encoded before going into the
                            // template.
                            responseresult = string.Format(this.templateError, action, HttpUtility.JavaScriptStringEncode("文件上传失败！请联系IT检查原因！" + result));
                        }
                    }
                    else
                    {
                        responseresult = string.Format(this.templateError, action, "请求失败！" + result + "！");
                        return responseresult;
                    }
                }
                catch (System.Net.WebException webEx)
                {
                    using (var stream = webEx.Response.GetResponseStream())
                    using (var reader = new System.IO.StreamReader(stream))
                    {
                        var errorContent = reader.ReadToEnd();
                        responseresult = string.Format(this.templateError, action, "HTTP 500 错误: " + errorContent);
                    }
                    responseresult = string.Format(this.templateError, action, "调用服务出错！" + webEx.Message + "！");
                }
                return responseresult;
            }
        }
        /// <summary>
        /// Appends one entry: a line with time, platform and sec-ch-ua, the User-Agent on the next
        /// line, and the error text when given; any failure, such as a missing log folder, only
        /// goes to the console.
        /// </summary>
        public static void LogExecutionTime(string filePath, string useragent, string platform, string secchua, string errorMessage = null)
        {
            try
            {
                using (StreamWriter writer = new StreamWriter(filePath, true))
                {
                    // 构造日志内容
                    string logContent = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} || {platform} || {secchua} ||\r\n{useragent}";
                    if (!string.IsNullOrEmpty(errorMessage))
                    {
                        logContent += $" | 错误: {errorMessage}";
                    }

                    // 写入日志
                    writer.WriteLine(logContent);
                    Console.WriteLine($"已记录日志: {logContent}");
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"写入日志文件失败: {ex.Message}");
            }
        }
        public bool IsReusable
        {
            get
            {
                // A new handler instance serves each request.
                return false;
            }
        }


    }
}
