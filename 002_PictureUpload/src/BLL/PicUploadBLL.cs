/*
 * Passes the upload page's data requests straight to PicUploadDAL with no checks or caching, so
 * UploadHandler gets back the DAL's DataTable or count unchanged; InitWebSiteConfig reads the
 * PictureUpload rows of the website config.
 */
using MS.DataAccess;
using PictureUpload.DAL;
using System.Data;

namespace PictureUpload.BLL
{
    public class PicUploadBLL
    {
        /// <summary>
        /// 添加上传文件信息
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="refileName"></param>
        /// <param name="savePath"></param>
        /// <param name="ScanDOID">二维码变换后的Uid</param>
        public static void InsertFileInfo(string fileName, string refileName, string savePath, int ScanDOID)
        {
            PicUploadDAL.InsertFileInfo(fileName, refileName, savePath, ScanDOID);
        }

        public static DataTable QueryUploadList()
        {
            var dt = PicUploadDAL.QueryUploadList();
            return dt;
        }

        public static DataTable QueryReceiveStatus()
        {
            var dt = PicUploadDAL.QueryReceiveStatus();
            return dt;
        }

        /// <summary>
        /// Declared as object but holds the DAL's DataTable; UploadHandler only puts it into
        /// ResponseModel.data for JSON serialization.
        /// </summary>
        internal static object QueryShipInstruction(string scanValue)
        {
           var dt=  PicUploadDAL.QueryShipInstruction(scanValue);
            return dt;
        }

        internal static int GetUploadedFileCount(string scanUid)
        {
            return PicUploadDAL.GetUploadedFileCount(scanUid);
        }

        public static void InitWebSiteConfig(string type)
        {
            var dt = PicUploadDAL.GetWebSiteConfig("PictureUpload");
        }
    }
}
