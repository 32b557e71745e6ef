/*
 * Outcomes of a genuine check, as interpreted by GetLicense.
 */
namespace wyDay.TurboActivate
{
    public enum IsGenuineResult
    {
        Genuine,
        GenuineFeaturesChanged,
        NotGenuine,
        NotGenuineInVM,
        InternetError
    }
}
