using System;
using System.Linq;
using System.Windows;
using Updater.Model;
using Updater.Model.ProductManager;

namespace Updater.ViewModels
{
    /// <summary>
    /// This ViewModel is responsible for providing data about a Product from the Model
    /// </summary>
    public class ProductViewModel : ViewModelBase
    {
        #region Data

        /// <summary>
        /// Globally unique identifier, as defined in the Model for this product.
        /// </summary>
        private Guid productGuid;

        /// <summary>
        /// Indicates the status of the currently installed version of this Product
        /// </summary>
        private Model.ProductManager.Product.ProductVersion.Status currentStatus;

        /// <summary>
        /// Indicates whether this product is marked as installed or not
        /// </summary>
        private bool isInstalled;

        /// <summary>
        /// Indicates whether this product is waiting on a reboot to finish Uninstall/Upgrading dependencies.
        /// </summary>
        private bool isPendingReboot;

        /// <summary>
        /// Indicates whether this product has a greater, already-installed version.
        /// </summary>
        private bool hasGreaterVersionInstalled;

        /// <summary>
        /// Indicates whether this product is currently within its service window.
        /// </summary>
        private bool isInWindow;

        /// <summary>
        /// The latest version available for installation (null if already installed)
        /// </summary>
        private Model.ProductManager.Product.VersionNumber newestVersion;

        /// <summary>
        /// The most recently installed valid version, or null if no valid version installed.
        /// </summary>
        private Model.ProductManager.Product.VersionNumber currentVersion;

        /// <summary>
        /// A string summarizing the state of this product.
        /// </summary>
        private string statusText;

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new ProductViewModel based on data from the given Product's CurrentVersion and NewestVersion.
        /// </summary>
        /// <param name="product">Contains the data about the product that this View Model will represent</param>
        public ProductViewModel(Product product)
        {
            // Assigned without raising PropertyChanged; SetDefaults announces ProductGUID once the
            // rest of the state is filled in.
            this.ProductGUID = product.ProductGUID;
            this.DisplayName = product.ProductName;

            // Construction and later calls to the public SetDefaults share this one path, so a
            // fresh instance and a refreshed one follow the same rules.
            this.SetDefaults(product);
        }

        /// <summary>
        /// Sets this ViewModel's properties to reflect the given Product, including the installed version (if applicable).
        /// </summary>
        /// <param name="product">Contains the data about the product that this View Model will represent</param>
        public void SetDefaults(Product product)
        {
            // A product with no CurrentVersion takes the else branch, which resets the two
            // versions, the status and the four flags.
            if (product.CurrentVersion != null)
            {
                //If the product has ever been installed, update all info from the latest installed version's data.
                this.newestVersion = Product.ProductManager.GetInstance().GetNewestVersion(product.CurrentVersion);
                // Validity decides only whether the installed version number is kept; IsInstalled
                // is computed the same way in both branches.
                if (Product.IsValid(product.CurrentVersion))
                {
                    // DateTime.MinValue marks a product that has never been installed, so any
                    // other install date counts as installed.
                    this.IsInstalled = product.NewestVersionDateInstalled != DateTime.MinValue;
                    this.currentVersion = product.CurrentVersion.VersionNumber;
                }
                else
                {
                    this.IsInstalled = product.NewestVersionDateInstalled != DateTime.MinValue;
                    // An invalid installed version leaves the CurrentVersion tooltip as an empty
                    // string.
                    this.currentVersion = null;
                }

                this.CurrentStatus = Product.GetProductInstallStatus(product.CurrentVersion);
                this.IsPendingReboot = Product.IsRebootNeeded(product.CurrentVersion);
                this.HasGreaterVersionInstalled = Product.HasGreaterVersionInstalled(product.CurrentVersion);
                this.IsInWindow = Product.IsInWindow(product.CurrentVersion);
            }
            else //Otherwise, this product is not installed and has no version, installed or latest.
            {
                this.newestVersion = null;
                this.currentVersion = null;
                this.CurrentStatus = Product.ProductVersion.Status.NOT_INSTALLED;
                this.IsInstalled = false;
                this.IsPendingReboot = false;
                this.HasGreaterVersionInstalled = false;
                this.IsInWindow = false;
            }

            // The property setters raise nothing, so these calls are the only change notifications
            // this class sends. StatusText is not among the names announced here.
            OnPropertyChanged("ProductGUID");
            OnPropertyChanged("CurrentStatus");
            OnPropertyChanged("IsInstalled");
            OnPropertyChanged("IsPendingReboot");
            OnPropertyChanged("HasGreaterVersionInstalled");
            OnPropertyChanged("IsInWindow");
            OnPropertyChanged("Status");
            OnPropertyChanged("LatestVersion");
            OnPropertyChanged("CurrentVersion");
        }

        #endregion

        #region Easy accessor/mutator properties

        /// <summary>
        /// Globally unique identifier, as defined in the Model for this product.
        /// </summary>
        public Guid ProductGUID
        {
            get { return productGuid; }
            set { productGuid = value; }
        }

        /// <summary>
        /// Indicates the status of the currently installed version of this Product
        /// </summary>
        public Model.ProductManager.Product.ProductVersion.Status CurrentStatus
        {
            get { return currentStatus; }
            // Plain store with no notification; Status is derived from this value on every read.
            set { currentStatus = value; }
        }

        /// <summary>
        /// Indicates whether this product is marked as installed or not
        /// </summary>
        public bool IsInstalled
        {
            get { return isInstalled; }
            set { isInstalled = value; }
        }

        /// <summary>
        /// Indicates whether this product is waiting on a reboot to finish Uninstall/Upgrading dependencies.
        /// </summary>
        public bool IsPendingReboot
        {
            get { return isPendingReboot; }
            set { isPendingReboot = value; }
        }

        /// <summary>
        /// Indicates whether this product has a greater, already-installed version.
        /// </summary>
        public bool HasGreaterVersionInstalled
        {
            get { return hasGreaterVersionInstalled; }
            set { hasGreaterVersionInstalled = value; }
        }

        /// <summary>
        /// Indicates whether this product is currently within its service window.
        /// </summary>
        public bool IsInWindow
        {
            get { return isInWindow; }
            set { isInWindow = value; }
        }

        #endregion

        #region ToolTip Properties

        /// <summary>
        /// Field that brings up a string to represent latest available version for this product.
        /// </summary>
        public string LatestVersion
        {
            get
            {
                if (newestVersion != null)
                {
                    // Only Major, Minor and Tertiary are shown; for example 4, 2 and 17 give
                    // "4.2.17".
                    return String.Format("{0}.{1}.{2}", newestVersion.Major, newestVersion.Minor, newestVersion.Tertiary);
                }

                // An empty string rather than null, so a bound tooltip shows blank text when there
                // is no newest version.
                return "";
            }
        }

        /// <summary>
        /// Field that brings up a string to represent latest version installed for this product.
        /// </summary>
        public string CurrentVersion
        {
            get
            {
                if (currentVersion != null)
                {
                    // Same format as LatestVersion; the text is empty when no valid version is
                    // installed.
                    return String.Format("{0}.{1}.{2}", currentVersion.Major, currentVersion.Minor, currentVersion.Tertiary);
                }

                return "";
            }
        }

        /// <summary>
        /// Field that brings up the statement status for this product.
        /// </summary>
        public string Status
        {
            get
            {
                // Computed on each read from CurrentStatus, IsInstalled and IsInWindow; nothing is
                // cached.
                switch (CurrentStatus)
                {
                    case Model.ProductManager.Product.ProductVersion.Status.UP_TO_DATE:
                    {
                        return "Up to date";
                    }
                    case Model.ProductManager.Product.ProductVersion.Status.UPGRADE_NEEDED:
                    {
                        return "Upgrade needed";
                    }
                    case Model.ProductManager.Product.ProductVersion.Status.UNINSTALL_NEEDED:
                    {
                        return "Uninstall needed";
                    }
                    case Model.ProductManager.Product.ProductVersion.Status.NOT_INSTALLED:
                    {
                        return "Not installed";
                    }
                    case Model.ProductManager.Product.ProductVersion.Status.UNKNOWN:
                    {
                        // An unknown status is refined only for an installed product outside its
                        // service window; every other unknown case reads "Status unknown".
                        if (IsInstalled && !IsInWindow)
                        {
                            return "Installed outside window";
                        }
                        return "Status unknown";
                    }
                    case Model.ProductManager.Product.ProductVersion.Status.REBOOT_NEEDED:
                    {
                        return "Reboot needed";
                    }
                    // Reached only by a Status value not named above, which an enum variable can
                    // still hold.
                    default: //Will not reach here
                    {
                        return "BAD STATUS";
                    }
                }
            }
        }


        /// <summary>
        /// The contents of this ViewModel's StatusText field.
        /// </summary>
        public string StatusText
        {
            get { return statusText; }
            set { statusText = value; }
        }

        #endregion
    }
}
