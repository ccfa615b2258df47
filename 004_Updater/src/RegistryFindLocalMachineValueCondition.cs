/*
 * Passes when a named string value under a subkey of HKEY_LOCAL_MACHINE equals RequiredValue. The
 * key is opened read-only and its value names are scanned for ValuesToSearch. Only a matching name
 * whose value is of string kind is compared. A missing key, a missing name, another value kind or
 * different content yields false.
 */
using System;
using Microsoft.Win32;

namespace Updater
{
    public class RegistryFindLocalMachineValueCondition : ICondition
    {
        private string name;
        private string subKey;
        private string values;
        private string requiredValue;

        public RegistryFindLocalMachineValueCondition()
        {
        }

        public override string Name { get => name; set => name = value; }

        internal override bool CurrentResult
        {
            get
            {
                // Opened read-only; OpenSubKey returns null when the subkey does not exist.
                RegistryKey key = Registry.LocalMachine.OpenSubKey(SubKeyToSearch, false);

                // Fail if we found no key to search
                if (key == null)
                {
                    return false;
                }

                string[] valueNames = key.GetValueNames();

                for (int iValue = 0; iValue < valueNames.Length; iValue += 1)
                {
                    string valueName = valueNames[iValue];

                    // Ordinal, case-sensitive comparison, so a value named "Path" does not match a
                    // ValuesToSearch of "path".
                    if (valueName.Equals(ValuesToSearch))
                    {
                        // Guards the cast below: a DWORD or binary value would make it throw.
                        // ExpandString values are excluded as well.
                        if (key.GetValueKind(valueName) == RegistryValueKind.String)
                        {

                            // Exact content match; a null RequiredValue makes Equals return false.
                            if (((string)key.GetValue(valueName)).Equals(RequiredValue))
                            {
                                return true;
                            }
                        }
                    }
                }

                return false;
            }
        }

        public string SubKeyToSearch { get => subKey; set => subKey = value; }
        public string ValuesToSearch { get => values; set => values = value; }
        public string RequiredValue { get => requiredValue; set => requiredValue = value; }
    }
}
