using System;
using System.Security.Principal;
using Newtonsoft.Json;

namespace PlayerAccountAuthorizationSDK
{
	/// <summary>
	/// Dunning.
	/// </summary>
	public class Dunning
	{
        DateTime suspendAt;

        /// <summary>
        /// Initializes a new instance of the <see cref="T:PlayerAccountAuthorizationSDK.Dunning"/> class.
        /// </summary>
        /// <param name="suspendAt">Suspend at.</param>
        public Dunning(DateTime suspendAt)
        {
            this.SuspendAt = suspendAt;
        }

        /// <summary>
        /// service suspension date and time in ISO8601 format.
        /// </summary>
        public DateTime SuspendAt
		{
			get
			{
                return this.suspendAt;
			}
			set
			{
                this.suspendAt = value;
			}
		}
	}
}
