/*
 * Passes when a version string stored in the registry is at or above a configured minimum. The
 * value is read through RegistryOperations with no hive given and parsed as a System.Version.
 * UpdaterCore.CompareVersionNumbers then ranks it against MinimumRequiredVersion.
 */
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
                object value = RegistryOperations.RetrieveValue(KeyName, ValueName, null);
                if (value == null)
                {
                    // FAIL if we don't know
                    return false;
                }

                // The cast throws if the stored value is not a string. The Version constructor
                // throws for text such as "7" or "abc". These exceptions propagate rather than
                // yielding false.
                Version registryVersion = new Version((string)value);

                // True when the registry's version is at or above the minimum.
                return UpdaterCore.CompareVersionNumbers(registryVersion, MinimumRequiredVersion) >= 0;
            }
        }

        public string KeyName { get => keyName; set => keyName = value; }
        public string ValueName { get => valueName; set => valueName = value; }
        public Product.VersionNumber MinimumRequiredVersion { get => minimumVersion; set => minimumVersion = value; }
    }
}
