/*
 * Wraps one settings store in typed static properties. Each getter passes a default, returned when
 * nothing is stored, and each setter passes the new value. The store is created once, when the
 * class is first used, and all properties share it.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Management;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Security;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using System.Windows;
using System.Windows.Media.Effects;
using System.Windows.Threading;

namespace App.Instances
{
	internal static partial class UpdaterSettings
	{
		private static AppSettingsLibrary.AppSettingsCore settings = SettingsStoreFactory.Create(ResourceStringTable.ReadString(3105), null);

		internal static Exception GetLastError()
		{
			return null;
		}

		internal static bool ShowOnStartup
		{
			// Neither accessor passes a key, only a default or a value, so the store decides which
			// setting each call refers to.
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return settings.GetSetting<bool>(ResourceBlob.ReadInt32(900) != 0);
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				settings.SetSetting<bool>(value);
			}
		}

		internal static DateTime LastFullUpdate
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				// When no full update has been recorded, DateTime.MinValue comes back, which sorts
				// before any real time.
				return settings.GetSetting<DateTime>(DateTime.MinValue);
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				settings.SetSetting<DateTime>(value);
			}
		}

		internal static Version LastVersion
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				// Without a stored value, the default version is built from three stored integers. A
				// Version is kept as its text: XmlSerializer writes none of its read-only parts.
				return new Version(settings.GetSetting<string>(new Version(ResourceBlob.ReadInt32(904), ResourceBlob.ReadInt32(908), ResourceBlob.ReadInt32(912)).ToString()));
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				// For example, Version(1, 2, 3) is stored as "1.2.3" and parsed back by the
				// getter. A null value throws here before anything is stored.
				settings.SetSetting<string>(value.ToString());
			}
		}

		internal static Guid LastStartedInstall_ProductVersionGUID
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return settings.GetSetting<Guid>(Guid.Empty);
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				settings.SetSetting<Guid>(value);
			}
		}
	}
}
