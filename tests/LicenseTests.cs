/*
 * Checks LicenseManager with no valid licence stored. With nothing in the registry it reports
 * none, wrong offline activation keys are refused and not stored, and a stored trial whose times
 * have passed is reported as an expired trial. Values opens or creates the licence key in the
 * 32-bit view of HKEY_CURRENT_USER, and the trial test removes its values in finally.
 */
using System;
using LicenseFunctions;
using Microsoft.Win32;
using Xunit;

namespace Tests
{
    // The licence check against the refusing licence server stand-in; no test stores a valid licence.
    public class LicenseTests
    {
        private const string Key = @"SOFTWARE\MultichannelAsioRendererLicense";

        public LicenseTests()
        {
            // xUnit builds a new instance per test, so setup runs before each one.
            TestSetup.Init();
        }

        private static RegistryKey Values()
        {
            // The 32-bit view is named explicitly, so the same values are seen from a 64-bit
            // process.
            return RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry32).CreateSubKey(Key);
        }

        [Fact]
        public void WithoutAStoredLicenceAndARefusingServerNothingIsValid()
        {
            var manager = new LicenseManager();

            Assert.False(manager.LicenseValid);
            Assert.Equal(LicenseTypeEnum.None, manager.LicenseType);
            Assert.Equal("No valid license available.", manager.LicenseMessage);
            using (RegistryKey values = Values())
            {
                Assert.Null(values.GetValue("TrialLicenseKey"));
            }
        }

        [Fact]
        public void AWrongOfflineActivationKeyIsRefusedAndNothingIsStored()
        {
            var manager = new LicenseManager();

            Assert.False(manager.ActivateOfflineLicense("not an activation key"));
            // Prefixed and encrypted like an activation key, but with text other than this
            // machine's fingerprint.
            Assert.False(manager.ActivateOfflineLicense(CryptographyHelper.Encrypt("OA" + "another machine")));
            Assert.StartsWith("OA", manager.GetOfflineActivationLicense());
            using (RegistryKey values = Values())
            {
                Assert.Null(values.GetValue("OfflineActivationKey"));
            }
            manager.UpdateLicenseStatus();
            Assert.False(manager.LicenseValid);
        }

        [Fact]
        public void AnExpiredTrialIsReportedAndNotValid()
        {
            // TR, this machine's fingerprint, then two past timestamps, so the trial has ended.
            string trial = "TR" + FingerPrint.Value() + " 2020-01-01 12:00:00 2019-12-22";
            using (RegistryKey values = Values())
            {
                values.SetValue("TrialLicenseKey", trial);
                values.SetValue("TrialLicenseKeyEncrypted", CryptographyHelper.Encrypt(trial));
            }
            try
            {
                var manager = new LicenseManager();

                Assert.Equal("Your trial version expired.", manager.LicenseMessage);
                Assert.False(manager.LicenseValid);
                Assert.Equal(LicenseTypeEnum.Trial, manager.LicenseType);
            }
            finally
            {
                using (RegistryKey values = Values())
                {
                    // With false, a missing value does not throw.
                    values.DeleteValue("TrialLicenseKey", false);
                    values.DeleteValue("TrialLicenseKeyEncrypted", false);
                }
            }
        }
    }
}
