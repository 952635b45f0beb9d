/*
 * Abstracts showing a message together with a title.
 */
using System.Windows.Forms;

namespace CoreLibrary.LicenseModules
{
    public interface IMessageShow
    {
        void ShowMessage(string title, string message);
    }
}
