/*
 * Two account-gated conditions, both of which pass outright when UpdaterCore.TestForAccountNeeded
 * reports that no account is needed. Otherwise, ValidAccountCondition requires MyAccountInfo to be
 * set. PlayerVersionCondition instead compares the player version from app settings with
 * RequiredVersion and passes only when they compare equal.
 */
using System;
using PlayerAccountAuthorizationSDK;
using ServiceContracts;

namespace Updater
{
    public class ValidAccountCondition : ICondition
    {
        private string name;

        public ValidAccountCondition()
        {
        }

        public override string Name { get => name; set => name = value; }

        internal override bool CurrentResult
        {
            get
            {
                // SUCCEED if we don't need an account
                if (UpdaterCore.TestForAccountNeeded() == false)
                {
                    // Unlike FeatureBitCondition and SubscriberGroupsCondition, which fail in this
                    // situation.
                    return true;
                }

                // SUCCEED if we have an account and need one, FAIL otherwise
                return UpdaterCore.MyAccountInfo != null;
            }
        }
    }

    public class PlayerVersionCondition : ICondition
    {
        private string name;
        private string requiredVersion;

        public PlayerVersionCondition()
        {
        }

        public override string Name { get => name; set => name = value; }

        internal override bool CurrentResult
        {
            get
            {
                // SUCCEED if we don't need an account
                if (UpdaterCore.TestForAccountNeeded() == false)
                {
                    return true;
                }

                // MyAccountInfo is not checked here, so the comparison runs even when an account
                // is needed but absent. A missing or malformed setting makes the Version
                // constructor throw.
                return UpdaterCore.CompareVersionNumbers(new Version(AppSettingsProvider.GetSetting(AppSettingKeys.POKEMOTION_PLAYER_VERSION_VERSIONEXE)), RequiredVersion) == 0;
            }
        }

        /// <summary>
        /// Stored exactly as set. No parsing or validation happens until it is compared.
        /// </summary>
        public string RequiredVersion
        {
            get
            {
                return this.requiredVersion;
            }

            set
            {
                this.requiredVersion = value;
            }
        }
    }
}
