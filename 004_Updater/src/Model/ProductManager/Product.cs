using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace Updater.Model.ProductManager
{
    /// <summary>
    /// A product the updater looks after: its versions, each with the conditions for having it
    /// and the date it was installed on this machine, as the products file gives them.
    /// </summary>
    public class Product
    {
        public Guid ProductGUID { get; set; }

        public string ProductName { get; set; }

        public bool SupportsVersioning { get; set; }

        public List<ProductVersion> Versions { get; set; } = new List<ProductVersion>();

        /// <summary>
        /// The version installed last, or null when none is installed.
        /// </summary>
        [XmlIgnore]
        public ProductVersion CurrentVersion
        {
            get { return Versions.Where(v => v.DateInstalled != null).OrderBy(v => v.DateInstalled).LastOrDefault(); }
        }

        /// <summary>
        /// When the current version was installed; DateTime.MinValue when none is installed.
        /// </summary>
        [XmlIgnore]
        public DateTime NewestVersionDateInstalled
        {
            get { return CurrentVersion == null ? DateTime.MinValue : CurrentVersion.DateInstalled.Value; }
        }

        /// <summary>
        /// The installed version when it has a version number, else null.
        /// </summary>
        public ProductVersion GetProductVersionNumber()
        {
            return CurrentVersion != null && IsValid(CurrentVersion) ? CurrentVersion : null;
        }

        public static bool IsValid(ProductVersion version)
        {
            return version.VersionNumber != null;
        }

        /// <summary>
        /// A version waiting for a reboot is REBOOT_NEEDED; outside its install window its status
        /// is UNKNOWN; with a condition no longer met UNINSTALL_NEEDED; with a newer version ready
        /// to install UPGRADE_NEEDED; else UP_TO_DATE.
        /// </summary>
        public static ProductVersion.Status GetProductInstallStatus(ProductVersion version)
        {
            if (IsRebootNeeded(version))
            {
                return ProductVersion.Status.REBOOT_NEEDED;
            }
            if (!IsInWindow(version))
            {
                return ProductVersion.Status.UNKNOWN;
            }
            if (!version.Conditions.All(c => c.IsMet))
            {
                return ProductVersion.Status.UNINSTALL_NEEDED;
            }
            return version.CompareToVersion() ? ProductVersion.Status.UP_TO_DATE : ProductVersion.Status.UPGRADE_NEEDED;
        }

        /// <summary>
        /// True while one of the version's RebootedSinceInstallConditions is not met.
        /// </summary>
        public static bool IsRebootNeeded(ProductVersion version)
        {
            return version.Conditions.OfType<RebootedSinceInstallCondition>().Any(c => !c.IsMet);
        }

        /// <summary>
        /// True when a higher version of the same product is installed too.
        /// </summary>
        public static bool HasGreaterVersionInstalled(ProductVersion version)
        {
            return IsValid(version) && Owner(version).Versions.Any(v => v.DateInstalled != null && IsValid(v) && AsVersion(v.VersionNumber) > AsVersion(version.VersionNumber));
        }

        /// <summary>
        /// True when every InstallTimeWindowCondition of the version is met now.
        /// </summary>
        public static bool IsInWindow(ProductVersion version)
        {
            return version.Conditions.OfType<InstallTimeWindowCondition>().All(c => c.IsMet);
        }

        private static Product Owner(ProductVersion version)
        {
            return ProductManager.GetInstance().Products.Single(p => p.Versions.Contains(version));
        }

        /// <summary>
        /// The number as a Version, in the order Major.Minor.Tertiary.Build.
        /// </summary>
        internal static Version AsVersion(VersionNumber number)
        {
            return new Version(number.Major, number.Minor, number.Tertiary, number.Build);
        }

        public class ProductVersion
        {
            public enum Status
            {
                UP_TO_DATE,
                UPGRADE_NEEDED,
                UNINSTALL_NEEDED,
                NOT_INSTALLED,
                UNKNOWN,
                REBOOT_NEEDED
            }

            public Guid ProductVersionGUID { get; set; }

            public VersionNumber VersionNumber { get; set; }

            [XmlArrayItem(typeof(ProductCondition))]
            [XmlArrayItem(typeof(RegistryFindLocalMachineValueCondition))]
            [XmlArrayItem(typeof(RegistryMinimumVersionCondition))]
            [XmlArrayItem(typeof(RegistryRequiredKeyCondition))]
            [XmlArrayItem(typeof(RegistryRequiredStringValueCondition))]
            [XmlArrayItem(typeof(RequiredFileCondition))]
            [XmlArrayItem(typeof(InstallTimeWindowCondition))]
            [XmlArrayItem(typeof(RunningProcessCondition))]
            [XmlArrayItem(typeof(RebootedSinceInstallCondition))]
            [XmlArrayItem(typeof(ValidAccountCondition))]
            [XmlArrayItem(typeof(PlayerVersionCondition))]
            [XmlArrayItem(typeof(FeatureBitCondition))]
            [XmlArrayItem(typeof(SubscriberGroupsCondition))]
            [XmlArrayItem(typeof(SubscriberSubscriptionCondition))]
            public List<ICondition> Conditions { get; set; } = new List<ICondition>();

            /// <summary>
            /// When this version was installed on this machine; null when it is not installed.
            /// </summary>
            public DateTime? DateInstalled { get; set; }

            /// <summary>
            /// True when no newer version of the product is ready to install, so this one is the
            /// newest that may be had now.
            /// </summary>
            public bool CompareToVersion()
            {
                return ProductManager.GetInstance().GetNewestVersion(this) == null;
            }
        }

        /// <summary>
        /// A version number, shown as Major.Minor.Tertiary; Build is its fourth part.
        /// </summary>
        public class VersionNumber
        {
            public int Major { get; set; }

            public int Minor { get; set; }

            public int Build { get; set; }

            public int Tertiary { get; set; }
        }

        /// <summary>
        /// The products of the products file, Products.xml beside the program, read on first use.
        /// </summary>
        [XmlRoot("Products")]
        public class ProductManager
        {
            private static ProductManager instance;

            [XmlElement("Product")]
            public List<Product> Products { get; set; } = new List<Product>();

            public static ProductManager GetInstance()
            {
                if (instance == null)
                {
                    string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Products.xml");
                    if (!File.Exists(path))
                    {
                        return instance = new ProductManager();
                    }
                    using (StreamReader reader = File.OpenText(path))
                    {
                        instance = (ProductManager)new XmlSerializer(typeof(ProductManager)).Deserialize(reader);
                    }
                }
                return instance;
            }

            /// <summary>
            /// The highest version of the version's product that is higher than it and whose
            /// conditions are all met now; null when there is none.
            /// </summary>
            public VersionNumber GetNewestVersion(ProductVersion version)
            {
                return Owner(version).Versions
                    .Where(v => IsValid(v) && (!IsValid(version) || AsVersion(v.VersionNumber) > AsVersion(version.VersionNumber)) && v.Conditions.All(c => c.IsMet))
                    .Select(v => v.VersionNumber).OrderBy(AsVersion).LastOrDefault();
            }
        }
    }
}
