/*
 * Abstracts a prompt that reports success and outputs an account code.
 */
namespace CoreLibrary.LicenseModules
{
    public interface IGetInfoForm
    {
        bool GetInfo(out string accountCode);
    }
}
