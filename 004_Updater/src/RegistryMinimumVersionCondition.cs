using System;

namespace Updater
{
    using Product = Model.ProductManager.Product;

    public class RegistryMinimumVersionCondition : ICondition
    {
        private string name;
        private string keyName;
        private string valueName;
        private Product.VersionNumber minimumVersion;

        public RegistryMinimumVersionCondition()
        {
        }

        public override string Name { get => name; set => name = value; }

        internal override bool CurrentResult
        {
            get
            {
                object key = RegistryOperations.RetrieveValue(KeyName, ValueName, null);
                if (key == null)
                {
                    // FAIL if we don't know
                    return false;
                }

                Version requestedVersion = new Version((string)key);

                // True when the registry's version is at or above the minimum.
                return (UpdaterCore.CompareVersionNumbers(requestedVersion, MinimumRequiredVersion)
                        >= 0 ? true : false);
            }
        }

        public string KeyName { get => keyName; set => keyName = value; }
        public string ValueName { get => valueName; set => valueName = value; }
        public Product.VersionNumber MinimumRequiredVersion { get => minimumVersion; set => minimumVersion = value; }
    }
}
