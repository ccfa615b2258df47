using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using System.Xml.Serialization;

namespace Updater
{
	using Product = Model.ProductManager.Product;

	/// <summary>
	/// Checks if the required file exists with the given version. If the file exists but does not contain version info, this condition will fail.
	/// </summary>
	public class RequiredFileCondition : ICondition
	{
		public RequiredFileCondition()
		{
		}

		string nameBackingField;
		/// <summary>
		/// Name of this condition for debugging.
		/// </summary>
		public override string Name { get => nameBackingField; set => nameBackingField = value; }

		/// <summary>
		/// Returns whether the conditions have been met.
		/// </summary>
		internal override bool CurrentResult
		{
			get
			{
				string fullPath = Environment.ExpandEnvironmentVariables(RequiredFilePath);


				bool conditionMet = File.Exists(fullPath);
				if (conditionMet && RequiredVersion != null)
				{
					FileVersionInfo version = FileVersionInfo.GetVersionInfo(fullPath);

					//file must exist, and share the version number
					conditionMet = version.ProductMajorPart == RequiredVersion.Major &&
								   version.ProductMinorPart == RequiredVersion.Minor && 
								   version.ProductBuildPart == RequiredVersion.Tertiary &&
								   version.ProductPrivatePart == RequiredVersion.Build;
				}

				return conditionMet;
			}
		}

		string requiredFilePathBackingField;
		/// <summary>
		/// Full location of the required file. This can be an environment variable.
		/// </summary>
		public string RequiredFilePath
		{
			get => requiredFilePathBackingField;
			set => requiredFilePathBackingField = value;
		}

		Product.VersionNumber requiredVersionBackingField;
		/// <summary>
		/// Version number of the required file.
		/// If this is null, then ignore the version.
		/// </summary>
		public Product.VersionNumber RequiredVersion
		{
			get => requiredVersionBackingField;
			set => requiredVersionBackingField = value;
		}
	}

	/// <summary>
	/// Allow update if at the given time windows. Generally useful for nightly builds where the update can only go through during certain times.
	/// </summary>
	public class InstallTimeWindowCondition : ICondition
	{
		public InstallTimeWindowCondition()
		{
		}

		string nameBackingField;
		/// <summary>
		/// Name of this condition for debug purposes.
		/// </summary>
		public override string Name { get => nameBackingField; set => nameBackingField = value; }

		/// <summary>
		/// Returns whether this condition is met.
		/// </summary>
		internal override bool CurrentResult
		{
			get
			{
				// A null list lifts the restriction, but an empty list never matches any day, so
				// the condition is then never met.
				if (DaysToSync == null)
				{
					//always return true if nothing is specified
					return true;
				}

				//get current time in pacific
				TimeZoneInfo pst = GetPST();
				// Days and times are judged by the Pacific wall clock, whatever zone the machine
				// is in.
				DateTime pacificTime = TimeZoneInfo.ConvertTime(DateTime.Now, pst);

				//check day of week
				if (DaysToSync.Contains(pacificTime.DayOfWeek))
				{
					//get the sync window deadline as a full DateTime
					DateTime updateWindowEnd;
					DateTime updateWindowStart;

					// A zero start, which an empty or missing WindowStartTime element also gives,
					// means a 15-minute window from Core.Settings.PlayerReloadTime, and
					// WindowEndTime is ignored. E.g. a reload time of 02:00 allows 02:00 to 02:15.
					if (WindowStartTime == TimeSpan.Zero)
					{
						updateWindowStart = pacificTime.Date.Add(Core.Settings.PlayerReloadTime);
						updateWindowEnd = updateWindowStart.Add(TimeSpan.FromMinutes(15));
					}
					else
					{
						// Both bounds fall on the same Pacific date, so a start of 22:00 with an
						// end of 02:00 never matches.
						updateWindowStart = pacificTime.Date.Add(WindowStartTime);
						updateWindowEnd = pacificTime.Date.Add(WindowEndTime);
					}
					
					// Both ends of the window are inclusive.
					return pacificTime >= updateWindowStart && pacificTime <= updateWindowEnd;
				}
				return false;
			}
		}

		/// <summary>
		/// Days to perform the update.
		/// </summary>
		public List<DayOfWeek> DaysToSync
		{
			get => daysToSyncBackingField;
			set
			{
				daysToSyncBackingField = value;
			}
		}
		List<DayOfWeek> daysToSyncBackingField;

		/// <summary>
		/// Window during the specified DaysToSync to allow the update.
		/// </summary>
		[XmlIgnore]
		public TimeSpan WindowStartTime { get => windowStartTimeBackingField; set => windowStartTimeBackingField = value; }
		TimeSpan windowStartTimeBackingField;

		/// <summary>
		/// Window during the specified DaysToSync to allow the update.
		/// </summary>
		[XmlIgnore]
		public TimeSpan WindowEndTime { get => windowEndTimeBackingField; set => windowEndTimeBackingField = value; }
		TimeSpan windowEndTimeBackingField;

		/// <summary>
		/// String encoded window start time for serialization.
		/// </summary>
		[XmlElement(DataType = "duration", ElementName = "WindowStartTime")]
		[System.ComponentModel.Browsable(false)]
		public string WindowStartTimeString
		{
			get
			{
				// Written as an xs:duration, e.g. 2 hours 30 minutes becomes "PT2H30M".
				return System.Xml.XmlConvert.ToString(WindowStartTime);
			}
			set
			{
				WindowStartTime = !string.IsNullOrEmpty(value) ? System.Xml.XmlConvert.ToTimeSpan(value) : TimeSpan.Zero;
			}
		}

		/// <summary>
		/// String encoded window end time for serialization.
		/// </summary>
		[System.ComponentModel.Browsable(false)]
		[XmlElement(DataType = "duration", ElementName = "WindowEndTime")]
		public string WindowEndTimeString
		{
			get
			{
				return System.Xml.XmlConvert.ToString(WindowEndTime);
			}
			set
			{
				// An empty value gives a zero end, and with a non-zero start no time of day can
				// then satisfy the window.
				WindowEndTime = !string.IsNullOrEmpty(value) ? System.Xml.XmlConvert.ToTimeSpan(value) : TimeSpan.Zero;
			}
		}
	}

	/// <summary>
	/// Stop the update if this process is running so as to avoid killing it or causing instability.
	/// </summary>
	public class RunningProcessCondition : ICondition
	{
		public RunningProcessCondition()
		{
		}

		string nameBackingField;
		public override string Name { get => nameBackingField; set => nameBackingField = value; }
		
		internal override bool CurrentResult
		{
			//check if there are any instances of the process runninggov
			get { return Process.GetProcessesByName(ProcessName).Any(); }
		}

		string processNameBackingField;
		public string ProcessName { get => processNameBackingField; set => processNameBackingField = value; }
	}

	/// <summary>
	/// Met when the computer has booted since the product was last installed.
	/// </summary>
	public class RebootedSinceInstallCondition : ICondition
	{
		string nameBackingField;
		/// <summary>
		/// Name of this condition for debugging.
		/// </summary>
		public override string Name { get => nameBackingField; set => nameBackingField = value; }
		/// <summary>
		/// Returns whether this condition is met.
		/// </summary>
		internal override bool CurrentResult
		{
			get
			{
				DateTime? lastInstalled = UpdaterCore.ReadStateDate(ProductVersionGUID);
				if(lastInstalled  == null)
				{
					// With no recorded install date, the machine counts as rebooted.
					return true;
				}
				else
				{
					// Strictly earlier, so an install recorded at the exact boot time does not
					// count.
					return lastInstalled < GetLastBootUpTime();
				}
			}
		}
		Guid productVersionGUIDBackingField;
		public Guid ProductVersionGUID { get => productVersionGUIDBackingField; set => productVersionGUIDBackingField = value; }

		/// <summary>
		/// Gets the time the computer booted.
		/// </summary>
		/// <returns></returns>
		public static DateTime GetLastBootUpTime()
		{
			ManagementObjectSearcher osSearcher = new ManagementObjectSearcher("SELECT LastBootUpTime FROM Win32_OperatingSystem");
			foreach (ManagementObject os in osSearcher.Get())
			{
				object lastBootupTime = os.GetPropertyValue("LastBootUpTime");
				if (lastBootupTime != null)
				{
					return ManagementDateTimeConverter.ToDateTime(lastBootupTime.ToString());
				}
			}

			// If WMI yields no boot time, MinValue makes any recorded install look later, so the
			// condition fails.
			return DateTime.MinValue;
		}
	}
}
