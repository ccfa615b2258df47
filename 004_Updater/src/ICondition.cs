using System;

namespace Updater
{
    /// <summary>
    /// A condition on a product version, read with it from the products file. A condition
    /// overrides CurrentResult or IsMet; each reads the other, so either override gives both.
    /// </summary>
    public abstract class ICondition
    {
        public abstract string Name { get; set; }

        internal virtual bool CurrentResult
        {
            get { return IsMet; }
        }

        internal virtual bool IsMet
        {
            get { return CurrentResult; }
        }

        /// <summary>
        /// The Pacific time zone: its Windows id, or its IANA id where that is unknown (Mono on Linux).
        /// </summary>
        protected static TimeZoneInfo GetPST()
        {
            try
            {
                return TimeZoneInfo.FindSystemTimeZoneById("Pacific Standard Time");
            }
            catch (TimeZoneNotFoundException)
            {
                return TimeZoneInfo.FindSystemTimeZoneById("America/Los_Angeles");
            }
        }
    }
}
