using System;
using System.Collections.Generic;
using System.Collections;
using System.Security.Principal;
using Newtonsoft.Json;

namespace PlayerAccountAuthorizationSDK
{
    /// <summary>
    /// Result object for getting player account info.
    /// </summary>
    public class GetAccountInfoResult
    {
        string userGuid;
        string userName;
        string businessName;
        bool isActiveStaff;
        string country;
        string timeZone;
        string authKey;
        string authKeyIp;
        DateTime createdAt;
        /// <summary>
        /// Stays null for an account that has never been modified, unlike CreatedAt, which is a
        /// non-nullable DateTime.
        /// </summary>
        DateTime? modifiedAt;
        DateTime serviceActivatedAt;
        Service service;
        string[] subscriptionKeys;
        Group[] groups;
        string[] legacyGroups;
        /// <summary>
        /// Keyed by permission name. GetEffectivePermission and HasPermission read it through the
        /// obsolete property.
        /// </summary>
        IDictionary<string, Permission> effectivePermissions;
        TrialCollection trials;
        IList<AdminAccount> adminableAccounts;
        /// <summary>
        /// Null means the account is not suspended. A non-null value carries the suspension time.
        /// </summary>
        Dunning dunning;
        IList<string> bannedUserInfo;

        /// <summary>
        /// The parameterless constructor leaves every reference field null and every DateTime at
        /// its default. The arrays are not created here.
        /// </summary>
        public GetAccountInfoResult()
        {
        }

        /// <summary>
        /// Unique user identification.
        /// </summary>
        public string UserGuid
        {
            get
            {
                return this.userGuid;
            }
            set
            {
                this.userGuid = value;
            }
        }

        /// <summary>
        /// email address of the user.
        /// </summary>
        public string UserName
        {
            get
            {
                return this.userName;
            }
            set
            {
                this.userName = value;
            }
        }

        /// <summary>
        /// A name of the User's business.
        /// </summary>
        public string BusinessName
        {
            get
            {
                return this.businessName;
            }
            set
            {
                this.businessName = value;
            }
        }

        /// <summary>
        /// A flag indicating the user is staff and currently active or an invitation pending.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public bool IsActiveStaff
        {
            get
            {
                return this.isActiveStaff;
            }
            set
            {
                this.isActiveStaff = value;
            }
        }

        /// <summary>
        /// The Service usage country by user. For example code shows JP or TH.
        /// </summary>
        public string Country
        {
            get
            {
                return this.country;
            }
            set
            {
                this.country = value;
            }
        }

        /// <summary>
        /// name of the timezone which is used to show DateTime. For example code shows Asia/Tokyo or Asia/Bangkok.
        /// </summary>
        public string TimeZone
        {
            get
            {
                return this.timeZone;
            }
            set
            {
                this.timeZone = value;
            }
        }

        /// <summary>
        /// An public-private key.
        /// If given value is null, authKeyIp must be null.
        /// </summary>
        public string AuthKey
        {
            // AuthKey and AuthKeyIp are documented as null together. The setters do not enforce
            // this, so callers must keep the pair consistent.
            get
            {
                return this.authKey;
            }
            set
            {
                this.authKey = value;
            }
        }

        /// <summary>
        /// An ip-range bundle. 240.X.Y.Z needs adding internal ip range.
        /// If given value is null, authKey must be null.
        /// </summary>
        public string AuthKeyIp
        {
            get
            {
                return this.authKeyIp;
            }
            set
            {
                this.authKeyIp = value;
            }
        }

        /// <summary>
        /// Account creation date and time in ISO8601 format.
        /// </summary>
        public DateTime CreatedAt
        {
            get
            {
                return this.createdAt;
            }
            set
            {
                this.createdAt = value;
            }
        }

        /// <summary>
        /// Account modification date and time in ISO8601 format.
        /// If account has never been modified, this value will be null.
        /// </summary>
        public DateTime? ModifiedAt
        {
            get
            {
                return this.modifiedAt;
            }
            set
            {
                this.modifiedAt = value;
            }
        }

        /// <summary>
        /// Service activation date and time in ISO8601 format.
        /// </summary>
        public DateTime ServiceActivatedAt
        {
            get
            {
                return this.serviceActivatedAt;
            }
            set
            {
                this.serviceActivatedAt = value;
            }
        }

        /// <summary>
        /// Target service information used to check authorization.
        /// </summary>
        public Service Service
        {
            get
            {
                return this.service;
            }
            set
            {
                this.service = value;
            }
        }

        /// <summary>
        /// Subscription of this user.
        /// If this user doses not subscribe any service, the value should be an empty array.
        /// </summary>
        public string[] SubscriptionKeys
        {
            get
            {
                return this.subscriptionKeys;
            }
            set
            {
                this.subscriptionKeys = value;
            }
        }

        /// <summary>
        /// Permissions of this user.
        /// If the user has no service or no permission, the value for the key service specified should be an empty array.
        /// </summary>
        public Group[] Groups
        {
            get
            {
                return this.groups;
            }
            set
            {
                this.groups = value;
            }
        }

        /// <summary>
        /// Legacy permissions of the user.
        /// </summary>
        public string[] LegacyGroups
        {
            get
            {
                return this.legacyGroups;
            }
            set
            {
                this.legacyGroups = value;
            }
        }

        /// <summary>
        /// Permissions of this user.
        /// If the user has no service or no permission, the value for the key service specified should be an empty array.
        /// </summary>
        [Obsolete("Use GetEffectivePermission instead")]
        public IDictionary<string, Permission> EffectivePermissions
        {
            get
            {
                return this.effectivePermissions;
            }
            set
            {
                this.effectivePermissions = value;
            }
        }

        /// <summary>
        /// Holds trial timing. It is null until assigned, so readers must check before using
        /// NextChange.
        /// </summary>
        public TrialCollection Trials
        {
            get
            {
                return this.trials;
            }
            set
            {
                this.trials = value;
            }
        }

        /// <summary>
        /// List of account that administrable by this user.
        /// </summary>
        public IList<AdminAccount> AdminableAccounts
        {
            get
            {
                return this.adminableAccounts;
            }
            set
            {
                this.adminableAccounts = value;
            }
        }

        /// <summary>
        /// Suspend information for the account.
        /// If the account not suspending, the value will be null.
        /// </summary>
        public Dunning Dunning
        {
            get
            {
                return this.dunning;
            }
            set
            {
                this.dunning = value;
            }
        }

        /// <summary>
        /// Bans on this user; empty when the user is not banned.
        /// </summary>
        public IList<string> BannedUserInfo
        {
            get
            {
                return this.bannedUserInfo;
            }
            set
            {
                this.bannedUserInfo = value;
            }
        }

        /// <summary>
        /// Gets effective permission of this user.
        /// </summary>
        /// <returns>Effective permission.</returns>
        /// <param name="permission">Permission.</param>
        public Permission GetEffectivePermission(Permissions permission)
        {
            Permission effectivePermission;
            // The lookup key is the string that ToString gives for the requested value, so the
            // dictionary keys must match those names exactly. EffectivePermissions must be set
            // before this is called; an empty dictionary makes every lookup miss.
            if(!this.EffectivePermissions.TryGetValue(permission.ToString(), out effectivePermission))
            {
                // A missing key yields a fresh Permission whose Effective is null rather than
                // false, so callers can tell "not reported" apart from "reported and denied".
                var p = new Permission();
                p.Effective = null;
                return p;
            }
            return effectivePermission;
        }

        /// <summary>
        /// Judge the user has specific permission or not.
        /// </summary>
        /// <returns><c>true</c>, if the user has permission, <c>false</c> otherwise.</returns>
        /// <param name="permission">Permission.</param>
        public bool? HasPermission(Permissions permission)
        {
            // This never returns a null Permission, so reading Effective is direct. The result is
            // null when the permission is absent from the dictionary.
            return this.GetEffectivePermission(permission).Effective;
        }
    }
}
