/*
 * Names two database roles numbered from 1, so default value 0 matches neither.
 */
namespace PlayerAccountAuthorizationSDK
{
    public enum DbRole
    {
        Master = 1,
        Slave = 2
    }
}
