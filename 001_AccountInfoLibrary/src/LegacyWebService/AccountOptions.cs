using System;
using System.Collections.Generic;

namespace LegacyWebService
{
    public class BMC
    {
        public string BMC_ID;

        public string status;
    }

    public class AccountOptions
    {
        public bool AllowBMCAuthorizationOverride;

        public bool AllowVNCForever;

        public bool BlockAllVNC;

        public string RemoteSupportPolicy;

        public TimeSpan PlayerReloadTime;

        public List<BMC> bmcs = new List<BMC>();
    }
}
