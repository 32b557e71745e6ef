/*
 * Extends the generic keyed settings contract with product-feedback, install-date and
 * installation-id accessors.
 */
namespace Mimebex.Setting
{
    public interface ICoreSettingService:ISettingService
    {

        bool GetProductFeedback();

        void SetProductFeedback(bool value);

        string GetInstallDate();

        string GetInstallationId();
    }
}
