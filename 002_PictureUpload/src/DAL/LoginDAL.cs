/*
 * Checks a sign-in by counting LoginEmployee rows whose username and password both equal the given
 * values.
 */
using MS.DataAccess;
using System;
using System.Data.SqlClient;
using System.Data;
using System.Linq;

namespace PictureUpload.DAL
{
    public class LoginDAL
    {
        public static int CheckLoginInfo(string userName, string passWord)
        {
            string sqlStr = @"select count(1) from LoginEmployee where username=@username and password=@password;
                                        ";
            // Null inputs are sent as empty strings; the count is 0 when nothing matches, and
            // UploadHandler.Login treats any other value as success.
            int count = Convert.ToInt32(MS.DataAccess.SqlHelper.ExecuteScalar(MS.DataAccess.SqlHelper.ConnectionString, CommandType.Text, sqlStr,
                new SqlParameter("@username", userName ?? string.Empty),
                new SqlParameter("@password", passWord ?? string.Empty)));
            return count;
        }
    }
}
