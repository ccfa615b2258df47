using System;
using System.Net.NetworkInformation;
using AccountInfoLibrary;

namespace LoggerLibrary
{
	/// <summary>
	/// What the Logger reads of the application: the stored account and whether there is a network.
	/// </summary>
	internal static class App
	{
		internal static class AppSettings
		{
			internal static class accountInfo
			{
				internal static Guid ID
				{
					get { return AccountInfo.AccountID; }
				}
			}
		}

		internal static bool IsNetworkAlive()
		{
			return NetworkInterface.GetIsNetworkAvailable();
		}
	}
}
