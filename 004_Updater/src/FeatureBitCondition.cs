using PlayerAccountAuthorizationSDK;
using System;

namespace Updater
{
    /// <summary>
    /// Passes only when an account is needed, account info is loaded, and the account grants the
    /// permission named by RequiredFeatureBit.
    /// </summary>
    public class FeatureBitCondition : ICondition
    {
        private string name;

        public FeatureBitCondition()
        {
        }

        public override string Name { get => name; set => name = value; }

        internal override bool CurrentResult
        {
            get
            {
                // FAIL if we don't need an account for this feature bit or don't have one
                if (!UpdaterCore.TestForAccountNeeded() || UpdaterCore.MyAccountInfo == null)
                {
                    return false;
                }

                Permissions requiredPermission;

                // A null or unknown name fails TryParse and the condition fails. Matching is
                // case-sensitive.
                if (Enum.TryParse(this.RequiredFeatureBit, out requiredPermission))
                {
                    bool? hasPermission = UpdaterCore.MyAccountInfo.HasPermission(requiredPermission);

                    // FAIL if we could not determine account status
                    if (hasPermission == null)
                    {
                        return false;
                    }

                    // if we made it here, return the answer for the feature bit
                    return hasPermission ?? false;
                }

                // FAIL if we couldn't parse the feature bits
                return false;
            }
        }

        public string RequiredFeatureBit { get; set; }
    }
}
