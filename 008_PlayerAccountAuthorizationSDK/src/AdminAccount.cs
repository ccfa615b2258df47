/*
 * Holds the identifier, user name and business name of one account, the element type of the
 * AdminableAccounts list in the account info result. The constructor passes each argument through
 * its property setter, and each property is a plain get and set over a private field with no
 * checks.
 */
using System.Security.Principal;
using Newtonsoft.Json;

namespace PlayerAccountAuthorizationSDK
{
	/// <summary>
	/// Admin account.
	/// </summary>
	public class AdminAccount
	{
        string userGuid;

        string userName;

        string businessName;

        /// <summary>
        /// Values are stored as given, so null or empty strings are kept. Without a parameterless
        /// constructor, code that creates an instance must supply all three.
        /// </summary>
        public AdminAccount(string userGuid, string userName, string businessName)
        {
            this.UserGuid = userGuid;
            this.UserName = userName;
            this.BusinessName = businessName;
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
    }
}
