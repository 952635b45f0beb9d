/*
 * Integration tests for the PictureUpload web site over HTTP. The Site fixture finds the
 * repository root and reuses a site already answering on port 8080, or runs start.sh and waits for
 * it. It gives the tests a cookie-less HttpClient, a form-POST helper for UploadHandler.ashx and a
 * scalar SQL helper on the site's SQLite database. Tests seed rows with a random eight-character
 * suffix so they don't clash with earlier runs or seed data. They then check the handler's JSON
 * answers, the order page's cookies, saved files, database rows and the receipts file of the order
 * service.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using Mono.Data.Sqlite;
using Newtonsoft.Json.Linq;
using PictureUpload.Model;
using SqlSugar;
using Xunit;

namespace PictureUpload.Tests
{
    /// <summary>
    /// The site as start.sh serves it; started here unless it already answers.
    /// </summary>
    public sealed class Site : IDisposable
    {
        public const string Url = "http://127.0.0.1:8080/";
        public readonly string Root;
        /// <summary>
        /// With UseCookies off nothing carries between requests, and a Cookie header set on a
        /// request is the only one sent.
        /// </summary>
        public readonly HttpClient Http = new HttpClient(new HttpClientHandler { UseCookies = false });
        private readonly Process _process;

        public Site()
        {
            Root = AppDomain.CurrentDomain.BaseDirectory;
            // BaseDirectory ends with '/', and GetDirectoryName of "a/b/" is "a/b", so trimming is
            // what lets each pass climb one folder.
            while (!File.Exists(Path.Combine(Root, "PictureUpload.sln")))
                Root = Path.GetDirectoryName(Root.TrimEnd('/'));
            if (!Answers())
            {
                _process = Process.Start(new ProcessStartInfo("bash", Path.Combine(Root, "002_PictureUpload/start.sh")) { UseShellExecute = false });
                // At most 120 polls a second apart; if the site still doesn't answer, construction
                // ends anyway and the tests fail on their requests.
                for (int i = 0; i < 120 && !Answers(); i++)
                    Thread.Sleep(1000);
            }
        }

        private bool Answers()
        {
            // Any exception, such as a refused connection, counts as not answering.
            try { return Http.GetAsync(Url + "GuideDOID.aspx").Result.IsSuccessStatusCode; }
            catch (Exception) { return false; }
        }

        /// <summary>
        /// Arguments alternate name and value, so Post("action", "login") sends action=login; an
        /// odd count throws on the missing value.
        /// </summary>
        public string Post(params string[] pairs)
        {
            var fields = new List<KeyValuePair<string, string>>();
            for (int i = 0; i < pairs.Length; i += 2)
                fields.Add(new KeyValuePair<string, string>(pairs[i], pairs[i + 1]));
            return Http.PostAsync(Url + "UploadHandler.ashx", new FormUrlEncodedContent(fields)).Result.Content.ReadAsStringAsync().Result;
        }

        public object Sql(string sql, params object[] values)
        {
            using (var connection = new SqliteConnection("Data Source=" + Path.Combine(Root, "002_PictureUpload/src/App_Data/PictureUpload.db")))
            {
                connection.Open();
                var command = new SqliteCommand(sql, connection);
                for (int i = 0; i < values.Length; i++)
                    command.Parameters.AddWithValue("@p" + i, values[i]);
                return command.ExecuteScalar();
            }
        }

        public void Dispose()
        {
            if (_process != null)
            {
                // Only a site this fixture started is stopped.
                Process.Start("kill", "-TERM " + _process.Id).WaitForExit();
                _process.WaitForExit(10000);
            }
        }
    }

    public class SiteTests : IClassFixture<Site>
    {
        private readonly Site _site;
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own suffix.
        /// </summary>
        private readonly string _unique = Guid.NewGuid().ToString("N").Substring(0, 8);

        public SiteTests(Site site)
        {
            _site = site;
        }

        [Fact]
        public void LoginChecksTheAccountAndEachField()
        {
            _site.Sql("INSERT INTO LoginEmployee (username, password) VALUES (@p0, 'pw1')", "user" + _unique);
            JObject ok = JObject.Parse(_site.Post("action", "login", "userName", "user" + _unique, "passWord", "pw1"));
            Assert.Equal("true", (string)ok["success"]);
            Assert.Equal("user" + _unique, (string)ok["data"]);
            JObject wrong = JObject.Parse(_site.Post("action", "login", "userName", "user" + _unique, "passWord", "pw2"));
            Assert.Equal("false", (string)wrong["success"]);
            Assert.Equal("账号/密码有误！请检查账号密码", (string)wrong["errorinfo"]);
            Assert.Equal("用户名不能为空！", (string)JObject.Parse(_site.Post("action", "login", "passWord", "pw1"))["errorinfo"]);
            Assert.Equal("密码不能为空！", (string)JObject.Parse(_site.Post("action", "login", "userName", "user" + _unique))["errorinfo"]);
        }

        [Fact]
        public void QueriesAnswerFromTheDatabase()
        {
            // The padded name is expected back trimmed from queryReceiveStatus.
            _site.Sql("INSERT INTO DP_Error_List (Name) VALUES (@p0)", "  error" + _unique + " ");
            var facility = _site.Sql("INSERT INTO Customer_Facility (CF_Chinese_Name) VALUES (@p0); SELECT last_insert_rowid()", "仓库" + _unique);
            _site.Sql("INSERT INTO DP_Order (TrackNo, CF_ID, Delivery_Date, Arrive_Date) VALUES (@p0, @p1, '2026-01-02', '2026-01-05')", "T" + _unique, facility);
            _site.Sql("INSERT INTO UploadFile (FileName, FilePath) VALUES (@p0, @p1)", "file" + _unique, "/x/" + _unique);

            JArray status = (JArray)JObject.Parse(_site.Post("action", "queryReceiveStatus"))["data"];
            // The first entry is a placeholder ahead of the database rows.
            Assert.Equal("---请选择---", (string)status[0]["Name"]);
            Assert.Contains(status, x => (string)x["Name"] == "error" + _unique);
            JArray ship = (JArray)JObject.Parse(_site.Post("action", "queryShipInstruction", "scanValue", "T" + _unique))["data"];
            // Single: exactly one order matches the track number, joined to its facility's name,
            // with both dates as stored.
            Assert.Equal(new JObject { ["TrackNo"] = "T" + _unique, ["CF_Chinese_Name"] = "仓库" + _unique, ["Delivery_Date"] = "2026-01-02", ["Arrive_Date"] = "2026-01-05" }.ToString(), ship.Single().ToString());
            JArray list = (JArray)JObject.Parse(_site.Post("action", "queryuploadlist"))["data"];
            Assert.Contains(list, x => (string)x["FileName"] == "file" + _unique && (string)x["FilePath"] == "/x/" + _unique);
        }

        [Fact]
        public void PlainPagesOpenAndHelloPostsBack()
        {
            Assert.Contains("请扫描送货单上的二维码", _site.Http.GetStringAsync(Site.Url + "GuideDOID.aspx").Result);
            Assert.Contains("action: 'login'", _site.Http.GetStringAsync(Site.Url + "LoginPage.aspx").Result);
            string page = _site.Http.GetStringAsync(Site.Url + "WebForm1.aspx").Result;
            // The hidden fields, HTML-decoded, go back with the post so the page accepts it as a
            // post-back.
            var fields = Regex.Matches(page, "type=\"hidden\" name=\"([^\"]+)\" id=\"[^\"]+\" value=\"([^\"]*)\"").Cast<Match>()
                .Select(m => new KeyValuePair<string, string>(m.Groups[1].Value, HttpUtility.HtmlDecode(m.Groups[2].Value))).ToList();
            fields.Add(new KeyValuePair<string, string>("Hello", "Hello"));
            Assert.True(_site.Http.PostAsync(Site.Url + "WebForm1.aspx", new FormUrlEncodedContent(fields)).Result.IsSuccessStatusCode);
        }

        private Dictionary<string, string> OrderPageCookies(string doId)
        {
            var response = _site.Http.GetAsync(Site.Url + "PictureUpload.aspx?do_id=" + doId).Result;
            Assert.True(response.IsSuccessStatusCode);
            // Each Set-Cookie is cut at the first ';' and first '='; "scanUid=1001; path=/" gives
            // scanUid mapped to "1001". Two cookies with one name would make ToDictionary throw.
            return response.Headers.GetValues("Set-Cookie").Select(c => c.Split(';')[0].Split(new[] { '=' }, 2))
                .ToDictionary(c => c[0], c => HttpUtility.UrlDecode(c[1]));
        }

        [Fact]
        public void OrderPageKeepsTheOrderOrTheErrorInCookies()
        {
            var cookies = OrderPageCookies("1001");
            Assert.Equal("1001", cookies["scanUid"]);
            Assert.Equal("", cookies["errorinfo"]);
            JObject order = (JObject)JArray.Parse(cookies["DPorderInfo"]).Single();
            Assert.Equal("TR1001", (string)order["TrackNo"]);
            Assert.Equal("5001", (string)order["Delivery_ID"]);
            Assert.Equal("易碎品请轻放 勿压  A B", (string)order["Special"]);
            // A numeric id with no order gives an empty array, not an error.
            Assert.Equal("[]", OrderPageCookies("424242")["DPorderInfo"]);

            // A do_id that is not a number, or is empty, gives the error text instead.
            Assert.Equal("二维码识别失败！请重新扫描二维码！", OrderPageCookies("abc")["errorinfo"]);
            Assert.Equal("二维码识别失败！请重新扫描二维码！", OrderPageCookies("")["errorinfo"]);
        }

        private string Upload(string trackNo, string deliveryId, params string[] fileNames)
        {
            // As the order page posts it: scanUid goes with its cookie.
            var form = new MultipartFormDataContent { { new StringContent("upload"), "action" }, { new StringContent(trackNo), "TrackNo" }, { new StringContent(deliveryId), "Delivery_ID" } };
            foreach (var name in fileNames)
                form.Add(new ByteArrayContent(new byte[] { 1, 2, 3 }), "file" + name, name);
            var request = new HttpRequestMessage(HttpMethod.Post, Site.Url + "UploadHandler.ashx") { Content = form };
            // The scanUid cookie is what the upload stores as SendBackDOID 1002.
            request.Headers.Add("Cookie", "scanUid=1002");
            return _site.Http.SendAsync(request).Result.Content.ReadAsStringAsync().Result;
        }

        /// <summary>
        /// Compared as exact text, spacing included.
        /// </summary>
        private const string UploadOk = "{\"action\":\"upload\",\"success\":\"true\",\"errorinfo\":\"\",\"data\":[] }";

        [Fact]
        public void UploadSavesRecordsAndReportsEachPhoto()
        {
            string receipts = Path.Combine(_site.Root, "stubs/OrderService/bin/Debug/net48/receipts.txt");
            string saved = Path.Combine(_site.Root, "002_PictureUpload/src/UploadFiles/");
            // Saved names are expected to number on from this count: with 4 earlier uploads,
            // TR1002-5.jpg and TR1002-6.png.
            int before = Convert.ToInt32(_site.Sql("SELECT count(1) FROM UploadFile WHERE SendBackDOID = 1002"));

            Assert.Equal(UploadOk, Upload("TR1002", "5002", "a.jpg", "b.png"));
            string first = "TR1002-" + (before + 1) + ".jpg", second = "TR1002-" + (before + 2) + ".png";
            Assert.True(File.Exists(saved + first) && File.Exists(saved + second));
            Assert.Equal("b.png", _site.Sql("SELECT FileName FROM UploadFile WHERE ReFileName = @p0 AND SendBackDOID = 1002 AND Source = 'PictureUpload'", second));
            Assert.Matches(@"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d$", (string)_site.Sql("SELECT InsertTime FROM UploadFile WHERE ReFileName = @p0", first));
            // A receipt line holds account id, bu id, DO id, file URL, delivery id and result,
            // separated by tabs.
            Assert.Contains(FileUpload.UploadAccountID + "\t" + FileUpload.UploadBuID + "\t1002\thttp://127.0.0.1:8080/UploadFiles/" + second + "\t5002\ttrue", File.ReadAllText(receipts));
            Assert.True(File.Exists(Path.Combine(_site.Root, "002_PictureUpload/src/log/performance_log_" + DateTime.Now.ToString("yyyyMMdd") + ".txt")));

            // A track number with an ampersand reaches the order service as written.
            Assert.Equal(UploadOk, Upload("TR&1002", "5002", "c.jpg"));
            Assert.Contains("\t1002\thttp://127.0.0.1:8080/UploadFiles/TR&1002-" + (before + 3) + ".jpg\t5002\ttrue", File.ReadAllText(receipts));
        }

        [Fact]
        public void UploadReportsEachFailureAsJson()
        {
            // No file in the request.
            Assert.Equal("请求异常！程序未接收到上传文件！", (string)JObject.Parse(Upload("TR1002", "5002"))["errorinfo"]);
            // Delivery 5999 is refused by the service, and the error carries its raw reply.
            string refused = (string)JObject.Parse(Upload("TR1002", "5999", "c.jpg"))["errorinfo"];
            Assert.StartsWith("文件上传失败！", refused);
            Assert.Contains("<a:Result>false</a:Result>", refused);
            // The service answers a Delivery_ID that is no number with a fault, which has no Result.
            JObject fault = JObject.Parse(Upload("TR1002", "", "d.jpg"));
            Assert.Equal("false", (string)fault["success"]);
            Assert.Contains("<faultstring>", (string)fault["errorinfo"]);

            int count = Convert.ToInt32(_site.Sql("SELECT count(1) FROM UploadFile WHERE SendBackDOID = 1002"));
            // An .aspx name is rejected and no file is saved under the next number.
            Assert.Equal("请求异常！上传文件名无效！", (string)JObject.Parse(Upload("TR1002", "5002", "page.aspx"))["errorinfo"]);
            Assert.False(File.Exists(Path.Combine(_site.Root, "002_PictureUpload/src/UploadFiles/TR1002-" + (count + 1) + ".aspx")));
        }

        [Fact]
        public void StartTakesTheServiceAddressWithoutAReleaseWebsiteRow()
        {
            // A private database built from schema.sql without the ReleaseWebsite row.
            string database = Path.Combine(Path.GetTempPath(), "config" + _unique + ".db");
            using (var connection = new SqliteConnection("Data Source=" + database))
            {
                connection.Open();
                new SqliteCommand(File.ReadAllText(Path.Combine(_site.Root, "002_PictureUpload/src/App_Data/schema.sql"))
                    + "DELETE FROM WebsiteConfig WHERE Param = 'ReleaseWebsite';", connection).ExecuteNonQuery();
            }
            var global = new Global { sugarDB = new SqlSugarClient(new ConnectionConfig { ConnectionString = "Data Source=" + database }) };
            // InitWebConfig is non-public, so it is called through reflection; the service URL is
            // then expected to be the fallback.
            typeof(Global).GetMethod("InitWebConfig", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(global, null);
            Assert.Equal("http://localhost:62419/Service.svc", FileUpload.url);
            File.Delete(database);
        }
    }
}
