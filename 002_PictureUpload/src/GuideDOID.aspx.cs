/*
 * Code-behind for the GuideDOID page; its Page_Load is empty.
 */
using System;

namespace PictureUpload
{
    public partial class GuideDOID : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
        }
    }
}
