namespace PlayerAccountAuthorizationSDK
{
    public static class Constants
    {
        /// <summary>
        /// Header that asks the service to answer from the master database.
        /// </summary>
        public const string DbRoleHttpHeaderName = "X-DbRole";

        public const string DbRoleMasterHttpHeaderValue = "Master";
    }
}
