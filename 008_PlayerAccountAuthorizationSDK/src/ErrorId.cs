namespace PlayerAccountAuthorizationSDK
{
    /// <summary>
    /// The error ids that a failed reply of the account info service can carry.
    /// </summary>
    public enum ErrorId
    {
        ValidationError,
        FormValidationError
    }
}
