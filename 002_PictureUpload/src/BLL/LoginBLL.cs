using PictureUpload.DAL;

namespace PictureUpload.BLL
{
    /// <summary>
    /// Passes through to LoginDAL. Callers treat zero as a failed login.
    /// </summary>
    public class LoginBLL
    {
        /// <summary>
        ///  检查账号密码
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="passWord"></param>
        /// <returns></returns>
        public static int CheckLoginInfo(string userName, string passWord)
        {
            return LoginDAL.CheckLoginInfo(userName, passWord);
        }
    }
}
