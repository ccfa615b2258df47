/*
 * Checks whether the current account holds a given subscription key, reading shared account info
 * from UpdaterCore.
 */
using System.Linq;

namespace Updater
{
    /// <summary>
    /// See ICondition for doc
    /// </summary>
    public class SubscriberSubscriptionCondition : ICondition
    {

        public override string Name { get; set; }

        internal override bool IsMet
        {
            get
            {
                // No loaded account info means the condition is not met.
                if (UpdaterCore.MyAccountInfo != null)
                    return UpdaterCore.MyAccountInfo.SubscriptionKeys.Contains(RequiredSubscription);
                return false;
            }
        }


        public string RequiredSubscription { get; set; }
    }

}
