using System;
using System.Security.Principal;
using Newtonsoft.Json;


namespace PlayerAccountAuthorizationSDK
{
	/// <summary>
	/// Trial collection.
	/// </summary>
	public class TrialCollection
	{
        /// <summary>
        /// Null when no trial-driven change in permissions is pending.
        /// </summary>
        DateTime? nextChange;

        /// <summary>
        ///Shows the time when the user's best permission changes the next due to trial expiry.Please check trial period and display to user such as banner.
        /// </summary>
        public DateTime? NextChange
		{
			get
			{
                return this.nextChange;
			}
			set
			{
                this.nextChange = value;
			}
		}

	}
}
