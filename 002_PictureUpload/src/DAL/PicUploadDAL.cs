/*
 * Holds the SQL behind the upload pages, each method running one statement through SqlHelper with
 * the connection string that Global sets at start. Writes add one UploadFile row per saved
 * picture, keyed by the scanned delivery-order ID in SendBackDOID, which GetUploadedFileCount
 * later counts so further files continue the numbering. Reads return the first table of the
 * dataset: config rows, the error-status list, order details by tracking number, or every uploaded
 * file.
 */
using MS.DataAccess;
using PictureUpload.Model;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace PictureUpload.DAL
{
    public class PicUploadDAL
    {

        public static void InsertFileInfo(string fileName, string refileName, string savePath, int scanUid)
        {
            // InsertTime is stored as server local time text in style 120 (yyyy-mm-dd hh:mi:ss),
            // and Source is always PictureUpload.
            string sqlStr = @"INSERT INTO UploadFile(FileName,ReFileName,FilePath,InsertTime,Source,SendBackDOID) 
                                        values(@FileName,@ReFileName,@FilePath,CONVERT(nvarchar(20),GETDATE(),120),'PictureUpload',@SendBackDOID);";
            SqlHelper.ExecuteNonQuery(SqlHelper.ConnectionString, CommandType.Text, sqlStr,
                new SqlParameter("@FileName", fileName ?? string.Empty),
                new SqlParameter("@ReFileName", refileName ?? string.Empty),
                new SqlParameter("@FilePath", savePath ?? string.Empty),
                new SqlParameter("@SendBackDOID", SqlDbType.Int) { Value = scanUid });
        }
        /// <summary>
        /// 查询 webConfig表的 网站配置设置
        /// </summary>
        /// <param name="type">网站设置的类型 例如 PictureUpload 或者 完工POD</param>
        /// <returns></returns>
        public static DataTable GetWebSiteConfig(string type)
        {
            var sql = $"select Param,ParamValue from WebsiteConfig where Type=@Type";
            var par = new SqlParameter("@Type", SqlDbType.NVarChar);
            par.Value = type;
            var dt = SqlHelper.ExecuteDataset(SqlHelper.ConnectionString, CommandType.Text, sql, par).Tables[0];
            return dt;
        }


        public static DataTable QueryReceiveStatus()
        {
            // The UNION adds a placeholder row with ID 0 beside the trimmed DP_Error_List names,
            // so the list carries a prompt entry.
            string sql ="select 0 ID,'---请选择---' Name Union select ID,trim(Name) as Name from DP_Error_List";
            var dt = SqlHelper.ExecuteDataset(SqlHelper.ConnectionString, CommandType.Text, sql).Tables[0];
            return dt;
        }

        internal static int GetUploadedFileCount(string scanUid)
        {
            string sql = @"select count(1) from UploadFile where SendBackDOID=@SendBackDOID";
            // A null scanUid is sent as DBNull, and since SendBackDOID = NULL matches no row, the
            // count is then 0.
            int count = Convert.ToInt32(MS.DataAccess.SqlHelper.ExecuteScalar(MS.DataAccess.SqlHelper.ConnectionString, CommandType.Text, sql,
                new SqlParameter("@SendBackDOID", (object)scanUid ?? DBNull.Value)));

            return count;
        }

        internal static DataTable QueryShipInstruction(string scanValue)
        {
            // The inner join drops orders without a matching Customer_Facility row; an unknown
            // tracking number gives an empty table.
            string sql = "select Do.TrackNo,cf.CF_Chinese_Name,Delivery_Date,Arrive_Date from DP_Order do Inner Join Customer_Facility cf on cf.CF_ID=do.CF_ID where TrackNo=@TrackNo";
            var dt = SqlHelper.ExecuteDataset(SqlHelper.ConnectionString, CommandType.Text, sql,
                new SqlParameter("@TrackNo", scanValue ?? string.Empty)).Tables[0];
            return dt;
        }

        public static DataTable QueryUploadList()
        {
            string sql = "SELECT FileName,FilePath FROM UploadFile";
            var dt = SqlHelper.ExecuteDataset(SqlHelper.ConnectionString, CommandType.Text, sql).Tables[0];
            return dt;
        }
    }
}
