using System.Security.Principal;
using Newtonsoft.Json;

namespace PlayerAccountAuthorizationSDK
{
	/// <summary>
	/// Target service information.
	/// </summary>
	public class Service
	{
        /// <summary>
        /// The key identifies the service. Name is only a display label and may differ between
        /// services with distinct keys.
        /// </summary>
        string key;
        string name;

		public Service()
		{
		}

		/// <summary>
		/// A unique string to identify the service.
		/// </summary>
		public string Key
		{
			get
			{
                return this.key;
			}
			set
			{
                this.key = value;
			}
		}

        /// <summary>
        /// A name of the service.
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

	}
}
