/*
 * Code-behind for WebForm1, whose Page_Load and Hello_Click handlers are both empty.
 */
using System;

namespace PictureUpload
{
    public partial class WebForm1 : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {

        }

        protected void Hello_Click(object sender, EventArgs e)
        {

        }
    }
}
