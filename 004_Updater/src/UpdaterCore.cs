using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AccountInfoLibrary;
using PlayerAccountAuthorizationSDK;

namespace Updater
{
    using Product = Model.ProductManager.Product;

    /// <summary>
    /// The updater's state: its version, how it was started, the account and the installed products.
    /// </summary>
    public static class UpdaterCore
    {
        private static GetAccountInfoResult myAccountInfo;

        /// <summary>
        /// Set when an install started this copy (-install).
        /// </summary>
        public static bool InstallStarted { get; set; }

        public static string CurrentVersion { get; set; }

        /// <summary>
        /// The stored account's info from the account service, loaded on first use. Null while no
        /// account is needed or the service gave none.
        /// </summary>
        public static GetAccountInfoResult MyAccountInfo
        {
            get
            {
                if (myAccountInfo == null && TestForAccountNeeded())
                {
                    try
                    {
                        // Run off the caller's thread, so a WPF dispatcher waiting here can't hold
                        // up the call's continuation.
                        ApiResponse<GetAccountInfoResult> response = Task.Run(() => AccountInfo.GetAccountInfo()).Result;
                        myAccountInfo = response.Success ? response.Data : null;
                    }
                    catch (Exception ex)
                    {
                        Core.ExceptionLog(Core.ApplicationName, "MyAccountInfo", ex, null, null, null);
                    }
                }
                return myAccountInfo;
            }
        }

        /// <summary>
        /// An account is needed once this machine's account credentials are stored.
        /// </summary>
        public static bool TestForAccountNeeded()
        {
            return AccountInfo.HasCompleteInfo;
        }

        /// <summary>
        /// The products that have an installed version.
        /// </summary>
        public static IEnumerable<Product> GetInstalledProducts()
        {
            return Product.ProductManager.GetInstance().Products.Where(p => p.CurrentVersion != null);
        }

        /// <summary>
        /// When the product version was installed, or null when it never was.
        /// </summary>
        public static DateTime? ReadStateDate(Guid productVersionGuid)
        {
            return Product.ProductManager.GetInstance().Products.SelectMany(p => p.Versions)
                .Where(v => v.ProductVersionGUID == productVersionGuid).Select(v => v.DateInstalled).FirstOrDefault();
        }

        /// <summary>
        /// Compares version to number (Major.Minor.Tertiary.Build): negative when version is lower,
        /// zero when equal, positive when higher.
        /// </summary>
        public static int CompareVersionNumbers(Version version, Product.VersionNumber number)
        {
            return CompareVersionNumbers(version, Product.AsVersion(number).ToString());
        }

        /// <summary>
        /// Compares version to the version text; missing parts count as 0, so 1.2 equals 1.2.0.0.
        /// </summary>
        public static int CompareVersionNumbers(Version version, string number)
        {
            Version other = new Version(number);
            return new Version(version.Major, version.Minor, Math.Max(version.Build, 0), Math.Max(version.Revision, 0))
                .CompareTo(new Version(other.Major, other.Minor, Math.Max(other.Build, 0), Math.Max(other.Revision, 0)));
        }

        /// <summary>
        /// Stops the updater: removes the tray icon when asked and gives up the single-instance events.
        /// </summary>
        public static void Shutdown(bool disposeIcon)
        {
            if (disposeIcon && MainWindow.GetMainWindow() != null)
            {
                MainWindow.GetMainWindow().DisposeIcon();
            }
            if (App._singleInstance != null)
            {
                App._singleInstance.Dispose();
            }
        }
    }
}
