// Stand-in for the TurboActivate class of wyDay's managed TurboActivate wrapper, whose native
// library cannot be had here. Written from the calls in Mimebex.Licensing.LimeLm only. Nothing can
// be activated or checked without the native library, so every member refuses by throwing
// TurboActivateException (the wrapper's base error type); LimeLmLicensingService catches it and
// answers EmptyLicense. No key is read, made or accepted.
namespace wyDay.TurboActivate
{
    public class TurboActivate
    {
        private const string NoNativeLibrary =
            "TurboActivate's native library is not available: nothing is activated, checked or trialled.";

        public TurboActivate(string versionGuid, string? location)
        {
        }

        public bool IsActivated() => throw new TurboActivateException(NoNativeLibrary);

        public IsGenuineResult IsGenuine(uint daysBetweenChecks, uint graceDaysOnInternetError, bool skipOffline, bool offlineShowInternetError)
            => throw new TurboActivateException(NoNativeLibrary);

        public string GetFeatureValue(string featureName, string defaultValue) => throw new TurboActivateException(NoNativeLibrary);

        public string GetPKey() => throw new TurboActivateException(NoNativeLibrary);

        public void UseTrial(TA_Flags flags, string? extraData) => throw new TurboActivateException(NoNativeLibrary);

        public uint TrialDaysRemaining(TA_Flags flags) => throw new TurboActivateException(NoNativeLibrary);

        public void Deactivate(bool eraseProductKey) => throw new TurboActivateException(NoNativeLibrary);
    }
}
