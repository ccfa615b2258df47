namespace CommonServices
{
    /// <summary>
    /// The library's strings.
    /// </summary>
    internal static class Resources
    {
        /// <summary>
        /// PlaylistItem.Type of a program entry.
        /// </summary>
        internal const string ProgramType = "Program";
        internal const string AlreadyImpersonated = "Already logged in; call Logout first.";
        internal const string ErrorFormattingMessage = "Error formatting the message of error code {0}.";
    }
}
