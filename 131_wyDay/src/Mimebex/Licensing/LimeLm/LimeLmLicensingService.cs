/*
 * Maps TurboActivate activation state onto the license models. GetLicense first checks whether the
 * product is activated and genuine. An activated, genuine product gets a StandardLicense filled
 * from custom fields. An activated product that fails the genuine check gets an EmptyLicense. Any
 * exception during those checks also gives an EmptyLicense. Otherwise it falls back to a verified
 * trial and then an unverified one. The private helpers catch and log their own errors and return
 * defaults, so a single failed lookup degrades one field rather than the whole result.
 */
using Mimebex.Licensing.Models;
using Serilog;
using System;
using System.Globalization;
using wyDay.TurboActivate;

namespace Mimebex.Licensing.LimeLm
{
    public class LimeLmLicensingService : ILicensingService
    {
        private readonly ILogger _logger;
        private readonly TurboActivate _ta;

        /// <summary>
        /// The logger is tagged with this class as its context. The single TurboActivate instance
        /// made here is shared by every method below.
        /// </summary>
        public LimeLmLicensingService(ILogger logger, string turboActivateVersionGuid)
        {
            _logger = logger.ForContext<LimeLmLicensingService>();

            _ta = new TurboActivate(turboActivateVersionGuid, null);
        }

        public LicenseBase GetLicense()
        {
            try
            {
                var isActivated = _ta.IsActivated();
                var isGenuineResult = GetIsGenuineResult();
                // InternetError is counted as genuine, so an activated machine that cannot reach
                // the server still receives its StandardLicense.
                bool isGenuine = isGenuineResult == IsGenuineResult.Genuine
                                    || isGenuineResult == IsGenuineResult.GenuineFeaturesChanged
                                    || isGenuineResult == IsGenuineResult.InternetError;

                if (isActivated && isGenuine)
                {
                    // Genuine license, read fields
                    var expireDate = GetLicenseCustomFieldData(FeatureNames.ExpireDate, string.Empty);
                    // Each field falls back to an empty string when the lookup fails, so the
                    // dictionary adds below never receive null from that path.
                    var licenseType = GetLicenseCustomFieldData(FeatureNames.LicenseType, string.Empty);
                    var userName = GetLicenseCustomFieldData(FeatureNames.UserName, string.Empty);
                    var key = GetKey();

                    var license = new StandardLicense();

                    license.Features.Add(FeatureNames.LicenseType, licenseType);
                    license.Features.Add(FeatureNames.UserName, userName);
                    license.Features.Add(FeatureNames.Key, key);
                    license.Features.Add(FeatureNames.ExpireDate, expireDate);
                    // A missing or unparsable expire_date becomes DateTime.MinValue, which makes
                    // StandardLicense.IsValid return false.
                    license.Expiration = ConvertToDateTime(expireDate);

                    _logger.LogLicenseDetails(license);
                    return license;
                }

                if (isActivated && !isGenuine)
                {
                    // Expire license, remaining features disabled
                    var emptyLicense = new EmptyLicense();
                    _logger.LogLicenseDetails(emptyLicense);
                    return emptyLicense;
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "GetLicense");
                var emptyLicense = new EmptyLicense();
                _logger.LogLicenseDetails(emptyLicense);
                return emptyLicense;
            }

            // This is reached only when the product is not activated and no exception was thrown
            // above. A verified trial is tried first. Only an EmptyLicense, meaning a non-expiry
            // failure, triggers the unverified retry. An expired verified trial returns a zero-day
            // TrialLicense and is kept as is.
            var trial = GetTrial(TA_Flags.TA_SYSTEM | TA_Flags.TA_VERIFIED_TRIAL);
            var trial2 = (trial is EmptyLicense) ? GetTrial(TA_Flags.TA_SYSTEM | TA_Flags.TA_UNVERIFIED_TRIAL) : trial;
            _logger.LogLicenseDetails(trial2);
            return trial2;
        }

        /// <summary>
        /// Errors are logged and swallowed, so callers get no indication of whether deactivation
        /// succeeded.
        /// </summary>
        public void RemoveLicenseKey()
        {
            try
            {
                _ta.Deactivate(true);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "RemoveLicenseKey");
            }
        }

        private string GetKey()
        {
            var key = string.Empty;
            try
            {
                key = _ta.GetPKey();
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "GetKey");
            }
            return key;
        }

        /// <summary>
        /// An expired trial maps to zero days, which TrialLicense.IsValid rejects. Any other
        /// failure returns EmptyLicense, the signal GetLicense uses to retry with other flags.
        /// </summary>
        private LicenseBase GetTrial(TA_Flags flags)
        {
            try
            {
                _ta.UseTrial(flags, null);
                var daysRemaining = this.TrialDaysRemainingMethod();
                return new TrialLicense { DaysRemaining = daysRemaining };
            }
            catch (TrialExpiredException)
            {
                return new TrialLicense { DaysRemaining = 0 };
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "GetTrial");
                return new EmptyLicense();
            }
        }

        private IsGenuineResult GetIsGenuineResult()
        {
            try
            {
                // Any exception is reported as NotGenuine, which sends an activated product to the
                // EmptyLicense branch.
                var isGenuineResult = _ta.IsGenuine(90, 14, true, false);
                return isGenuineResult;
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "GetIsGenuineResult");
                return IsGenuineResult.NotGenuine;
            }
        }

        private string GetLicenseCustomFieldData(string customFieldName, string defaultValue)
        {
            var fieldValue = defaultValue;
            try
            {
                fieldValue = _ta.GetFeatureValue(customFieldName, defaultValue);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "GetLicenseCustomFieldData " + customFieldName);
            }
            return fieldValue;
        }

        /// <summary>
        /// If parsing fails, TryParse leaves tryDate at DateTime.MinValue. For example, an empty
        /// string yields MinValue.
        /// </summary>
        private DateTime ConvertToDateTime(string date)
        {
            DateTime tryDate = DateTime.MinValue;
            try
            {
                DateTime.TryParse(date, CultureInfo.InvariantCulture, DateTimeStyles.None, out tryDate);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "ConvertToDateTime");
            }
            return tryDate;
        }

        /// <summary>
        /// Every failure yields 0 days, producing a TrialLicense whose IsValid is false.
        /// </summary>
        private int TrialDaysRemainingMethod()
        {
            int daysRemaining = 0;
            try
            {
                daysRemaining = (int)_ta.TrialDaysRemaining(TA_Flags.TA_SYSTEM | TA_Flags.TA_VERIFIED_TRIAL);
            }
            catch (MustUseTrialException ex)
            {
                _logger.Error(ex, "TrialDaysRemainingMethod");
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "TrialDaysRemainingMethod");
            }
            return daysRemaining;
        }
    }
}
