/*
 * Holds two conditions that read the current user's hive through RegistryOperations.RetrieveValue.
 * One passes when a lookup under a key returns anything. The other passes when a named value
 * equals RequiredValue. Both treat a null read as failure.
 */
namespace Updater
{
    public class RegistryRequiredKeyCondition : ICondition
    {
        private string name;
        private string keyName;

        public RegistryRequiredKeyCondition()
        {
        }

        public override string Name { get => name; set => name = value; }

        internal override bool CurrentResult
        {
            get
            {
                // The hive is fixed to CurrentUser whatever KeyName contains, and only a non-null
                // result counts as present.
                return RegistryOperations.RetrieveValue(KeyName, "", Microsoft.Win32.RegistryHive.CurrentUser) != null;
            }
        }

        public string KeyName { get => keyName; set => keyName = value; }
    }

    public class RegistryRequiredStringValueCondition : ICondition
    {
        private string name;
        private string keyName;
        private string valueName;
        private string requiredValue;

        public RegistryRequiredStringValueCondition()
        {
        }

        public override string Name { get => name; set => name = value; }

        internal override bool CurrentResult
        {
            get
            {
                object value = RegistryOperations.RetrieveValue(KeyName, ValueName, Microsoft.Win32.RegistryHive.CurrentUser);
                if (value == null)
                {
                    // FAIL if we don't know
                    return false;
                }

                // The cast throws if the value is stored as a non-string, for example a DWORD.
                // String == compares ordinally, so "On" and "on" differ.
                return (string)value == RequiredValue;
            }
        }

        public string KeyName { get => keyName; set => keyName = value; }
        public string ValueName { get => valueName; set => valueName = value; }
        public string RequiredValue { get => requiredValue; set => requiredValue = value; }
    }
}
