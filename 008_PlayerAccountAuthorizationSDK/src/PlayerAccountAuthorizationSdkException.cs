/*
 * The error type the SDK throws for its own failures, such as an unset service URL variable.
 */
using System;

namespace PlayerAccountAuthorizationSDK
{
    public class PlayerAccountAuthorizationSdkException : Exception
    {
        public PlayerAccountAuthorizationSdkException(string message) : base(message)
        {
        }
    }
}
