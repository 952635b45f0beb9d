/*
 * Runs once at application start to set up data access and site settings: the PictureUpload
 * connection string goes into SqlHelper's static ConnectionString used by every DAL query, a
 * SqlSugar client is built on the same database, and WebsiteConfig rows of type PictureUpload fill
 * the static service URL and public file path in FileUpload. The other event handlers are empty.
 */
using MS.DataAccess;
using PictureUpload.BLL;
using PictureUpload.Model;
using SqlSugar;
using System;
using System.Linq;
using System.Web;
using System.Web.SessionState;

namespace PictureUpload
{
    public class Global : System.Web.HttpApplication
    {
        public SqlSugarClient sugarDB { get; set; }
        protected void Application_Start(object sender, EventArgs e)
        {
            // If the PictureUpload entry is missing, the indexer returns null and this line
            // throws, so start-up fails.
            SqlHelper.ConnectionString = System.Configuration.ConfigurationManager.ConnectionStrings["PictureUpload"].ConnectionString;
            var db = new SqlSugarClient(new ConnectionConfig()
            {
                ConnectionString = SqlHelper.ConnectionString,//连接字符串
                DbType = SqlSugar.DbType.SqlServer,   //数据库类型
                IsAutoCloseConnection = true,//不设成true要手动close
                InitKeyType = InitKeyType.Attribute    //从实体特性中读取主键自增列信息 
            });
            // InitWebConfig reads through this property, so it must be assigned before the call
            // below.
            sugarDB = db;

            //初始化配置webconfig 设置
            InitWebConfig();
        }
        private void InitWebConfig()
        {
            var cfgList = sugarDB.Queryable<FileUpload.WebsiteConfig>().Where(x => x.Type == "PictureUpload").ToList();
            var cfg = cfgList.Find(x => x.Param == "ReleaseWebsite");
            var cfgOuter = cfgList.Find(x => x.Param == "WebserviceOuter");
            var cfgInner = cfgList.Find(x => x.Param == "WebserviceInner");
            // Only non-empty values overwrite, so without them FileUpload.url and LocalFilePath
            // keep their null defaults.
            if (!string.IsNullOrEmpty(cfgOuter?.ParamValue))
            {
                FileUpload.url = cfgOuter.ParamValue;
            }
            if(!string.IsNullOrEmpty(cfg?.ParamValue))
            {
                // A ReleaseWebsite value of X gives X/UploadFiles/, to which UploadHandler appends
                // each generated file name.
                FileUpload.LocalFilePath = cfg.ParamValue + "/UploadFiles/";
            }
           
        }
        protected void Session_Start(object sender, EventArgs e)
        {
        }

        protected void Application_BeginRequest(Object sender, EventArgs e)
        {
        }

        protected void Application_AuthenticateRequest(Object sender, EventArgs e)
        {
        }

        protected void Application_Error(Object sender, EventArgs e)
        {
        }

        protected void Session_End(Object sender, EventArgs e)
        {
        }

        protected void Application_End(Object sender, EventArgs e)
        {
        }
    }
}
