using System;

namespace Updater
{
    internal static class VersionHelpers
    {
        /// <summary>
        /// The version as Major.Minor.Build, the form the updater shows.
        /// </summary>
        internal static Version Ver(Version version)
        {
            return new Version(version.Major, version.Minor, version.Build);
        }
    }
}
