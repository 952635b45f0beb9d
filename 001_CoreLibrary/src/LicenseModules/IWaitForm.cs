/*
 * Abstracts a wait indicator that shows a caption and is closed with Close.
 */
namespace CoreLibrary.LicenseModules
{
    public interface IWaitForm
    {
        void UnblockingWait(string caption);
        void Close();
    }
}
