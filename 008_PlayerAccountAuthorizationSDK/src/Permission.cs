using System;
using System.Security.Principal;
using Newtonsoft.Json;

namespace PlayerAccountAuthorizationSDK
{
	/// <summary>
	/// Permission.
	/// </summary>
	public class Permission
	{
        /// <summary>
        /// Null means the effective state is unknown, and GetEffectivePermission returns this for a
        /// permission name it cannot find.
        /// </summary>
        bool? effective;
        /// <summary>
        /// Null when no time limit applies.
        /// </summary>
        DateTime? effectiveUntil;
        /// <summary>
        /// Kept as a string, not a DateTime, so its text is passed through unparsed.
        /// </summary>
        string lastEffective;
        string source;
		public Permission()
		{
		}

        /// <summary>
        ///Whether the permission is valid or not.
        /// </summary>
        public bool? Effective
		{
			get
			{
                return this.effective;
			}
			set
			{
                this.effective = value;
			}
		}

        /// <summary>
        ///Shows the time when the permission become invalid if a time limit is set.
        /// </summary>
        public DateTime? EffectiveUntil
		{
			get
			{
                return this.effectiveUntil;
			}
			set
			{
                this.effectiveUntil = value;
			}
		}

        /// <summary>
        ///This value indicates the time that the permission will become invalid if there are multiple sources for the permission and the one with the longest period is invalidated.
        /// </summary>
        public string LastEffective
		{
			get
			{
                return this.lastEffective;
			}
			set
			{
                this.lastEffective = value;
			}
		}

        /// <summary>
        ///Displays the reason why the permission is valid and the type of permission.
        /// </summary>
        public string Source
		{
			get
			{
                return this.source;
			}
			set
			{
                this.source = value;
			}
		}
	}
}
