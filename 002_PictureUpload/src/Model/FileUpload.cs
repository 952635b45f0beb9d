/*
 * Static settings shared by all requests plus the nested shapes the pages exchange: url and
 * LocalFilePath stay null until Global fills them from WebsiteConfig, and upload requests read
 * both. WebsiteConfig is the row type SqlSugar queries, ResponseModel and LoginResponseModel are
 * UploadHandler's JSON replies, and DPorderInfo is the order record read from the web service.
 */
using System;

namespace PictureUpload.Model
{
    public class FileUpload
    {
        public  static string url { get; set; }
        public static string LocalFilePath { get; set; }
        public static string urlLocal { get; set; } = @"http://localhost:62419/Service.svc";
        /// <summary>
        /// Constant values sent as HR_ID and Bu_ID in each upload SOAP request.
        /// </summary>
        public static  int UploadAccountID { get { return  60394; } }
        public static int UploadBuID { get { return 81; } }
        public class WebsiteConfig
        {
            public string Param { get; set; }
            public string  ParamValue  { get; set; }
            public string Type { get; set; }
        }
        public class ResponseModel
        {
            public bool success { get; set; }
            public object data { get; set; }
            public int totalCount { get; set; }
            public string errorinfo { get; set; } = "";
        }
        public class LoginResponseModel
        {
            /// <summary>
            /// success is text, "true" or "false", unlike ResponseModel's bool.
            /// </summary>
            public string success { get; set; }
            public string data { get; set; }
            public string action { get; set; }
            public string errorinfo { get; set; } = "";
        }

        public class DPorderInfo
        {
            public string DO_ID { get; set; }
            public string CustomerName { get; set; }
            public string TrackNo { get; set; }

            public string Delivery_Date { get; set; }
            public string Arrive_Date { get; set; }
            public string DP_Quantity_Sum{ get; set; }
            public string Special { get; set; }
            public string Delivery_ID { get; set; }



        }



    }
}
