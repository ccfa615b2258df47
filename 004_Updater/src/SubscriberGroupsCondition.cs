using PlayerAccountAuthorizationSDK;
using System.Collections.Generic;
using System.Linq;
using System;

namespace Updater
{
    /// <summary>
    /// Passes only when every ';'-separated name in RequiredGroups is held by the account, either
    /// as a group name or as a legacy group.
    /// </summary>
    public class SubscriberGroupsCondition : ICondition
    {
        public SubscriberGroupsCondition()
        {
        }

        private string name;

        public override string Name { get => name; set => name = value; }

        internal override bool CurrentResult
        {
            get
            {
                // FAIL if we don't need an account for these groups or don't have one
                if (!UpdaterCore.TestForAccountNeeded() || UpdaterCore.MyAccountInfo == null)
                {
                    return false;
                }

                string[] RequiredAdGroups = this.RequiredGroups.Split(new Char[] { ';' });

                IEnumerable<string> MyAdGroups = (from p in UpdaterCore.MyAccountInfo.Groups select p.Name).Union(UpdaterCore.MyAccountInfo.LegacyGroups);

                // Except uses the default string comparer, so names must match exactly, including
                // case.
                return RequiredAdGroups.Except(MyAdGroups).Any() == false;
            }
        }

        public string RequiredGroups { set; get; }
    }
}
