using System;
using System.Security.Principal;
using Newtonsoft.Json;

namespace PlayerAccountAuthorizationSDK
{
	/// <summary>
	/// Permission group.
	/// </summary>
	public class Group
	{
        /// <summary>
        /// The default is 0 when it is not set or not present in the data.
        /// </summary>
        int id;

        string name;

        /// <summary>
        /// A free-form string compared against the documented codes such as LEGACY or EXT_CP.
        /// Nothing here restricts it to those values.
        /// </summary>
        string type;

        bool isGroupAdmin;

        /// <summary>
        /// Relevant for groups of the legacy type. Otherwise it may be null.
        /// </summary>
        string legacyGroup;

        /// <summary>
        /// Permission group ID.
        /// </summary>
		public int Id
		{
			get
			{
                return this.id;
			}
			set
			{
                this.id = value;
			}
		}

        /// <summary>
        /// Permission group name.
        /// </summary>
		public string Name
		{
			get
			{
                return this.name;
			}
			set
			{
                this.name = value;
			}
		}

        /// <summary>
        /// Type of permission group.
        /// LEGACY : legacy permission group.
        /// EXT : new permission group (External administration).
        /// EXT_AGENT : new permission group (Agent operation).
        /// EXT_SYSTEM : new permission group (System administration).
        /// EXT_CP : new permission group (Service group).
        /// </summary>
		public string Type
		{
			get
			{
                return this.type;
			}
			set
			{
                this.type = value;
			}
		}

        /// <summary>
        /// A flag indicating the user is manager of the permission group.
        /// </summary>
        public bool IsGroupAdmin
		{
			get
			{
                return this.isGroupAdmin;
			}
			set
			{
                this.isGroupAdmin = value;
			}
		}

        /// <summary>
        /// Legacy administration type permission group.
        /// </summary>
        public string LegacyGroup
		{
			get
			{
                return this.legacyGroup;
			}
			set
			{
                this.legacyGroup = value;
			}
		}
	}
}
