/*
 * Checks how RegistrationManager.CheckRegistrationStatus stores and reads trial values through
 * RegistryManager. The first call saves a numeric app key and a start time in ticks, and later
 * calls keep that key. Tampered start, last-run or code values change the status. Each tampering
 * test calls the check once to seed the values, edits one value through the registry, then calls
 * the check again.
 */
using System;
using Util;
using Xunit;

namespace LiveAV.Tests
{
    public class RegistrationManagerTests : CleanState
    {
        private readonly RegistryManager registry = new RegistryManager();

        [Fact]
        public void FirstRunStartsTheTrialWithAKeyThatLaterRunsKeep()
        {
            Assert.Equal(RegistrationStatus.Not_Registered, RegistrationManager.CheckRegistrationStatus());
            string appKey = registry.Read(Constants.APPKEY_NAME);
            // The key must be exactly MAXSIZE_APPKEY digits, and the start time must fall within
            // the last minute of UTC ticks.
            Assert.Matches("^[0-9]{" + Constants.MAXSIZE_APPKEY + "}$", appKey);
            Assert.InRange(long.Parse(registry.Read(Constants.APPINIT_NAME)), DateTime.UtcNow.AddMinutes(-1).Ticks, DateTime.UtcNow.Ticks);

            Assert.Equal(RegistrationStatus.Not_Registered, RegistrationManager.CheckRegistrationStatus());
            Assert.Equal(appKey, registry.Read(Constants.APPKEY_NAME));
            Assert.Empty(Messages);
        }

        [Fact]
        public void TrialExpiresAfterMaxDays()
        {
            RegistrationManager.CheckRegistrationStatus();
            // Moving the start back by MAXDAYS_TRIAL + 1 days puts it one day past the limit.
            registry.Write(Constants.APPINIT_NAME, DateTime.UtcNow.AddDays(-Constants.MAXDAYS_TRIAL - 1).Ticks.ToString());

            Assert.Equal(RegistrationStatus.Expired, RegistrationManager.CheckRegistrationStatus());
        }

        [Fact]
        public void ClockSetBackIsInvalid()
        {
            RegistrationManager.CheckRegistrationStatus();
            // A last run stamped a day ahead of now looks like the clock was set back.
            registry.Write(Constants.APPLASTRUN_NAME, DateTime.UtcNow.AddDays(1).Ticks.ToString());

            Assert.Equal(RegistrationStatus.Invalid_Registration, RegistrationManager.CheckRegistrationStatus());
            Assert.Equal(new[] { "Invalid Registration info detected. [OK]" }, Messages);
        }

        [Theory]
        [InlineData("00001")]
        [InlineData("x0001")]
        public void StoredCodeThatDoesNotMatchIsInvalidAndRefused(string codeStart)
        {
            RegistrationManager.CheckRegistrationStatus();
            // Either start gives a 69-character code that the stored key does not validate, so
            // both the status check and a direct ValidateRegistrationCode call refuse it.
            string code = codeStart + new string('0', 64);
            registry.Write(Constants.APPREGKEY_NAME, code);

            Assert.Equal(RegistrationStatus.Invalid_Registration, RegistrationManager.CheckRegistrationStatus());
            Assert.Single(Messages);
            Assert.False(RegistrationManager.ValidateRegistrationCode(code, registry.Read(Constants.APPKEY_NAME)));
        }
    }
}
