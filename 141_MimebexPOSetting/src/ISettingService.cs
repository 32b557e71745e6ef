/*
 * Declares access to a product feedback flag and an install date.
 */
namespace Mimebex.PO.Setting
{
    public interface ISettingService
    {
        bool GetProductFeedback();
        void SetProductFeedback(bool value);

        string GetInstallDate();
    }
}
