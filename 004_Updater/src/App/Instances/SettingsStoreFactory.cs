namespace App.Instances
{
	internal static class SettingsStoreFactory
	{
		/// <summary>
		/// The settings store of the application, kept under HKCU\Software\[company]\[application].
		/// </summary>
		internal static AppSettingsLibrary.AppSettingsCore Create(string applicationName, string companyName)
		{
			return new AppSettingsLibrary.AppSettingsCore(applicationName, companyName);
		}
	}
}
