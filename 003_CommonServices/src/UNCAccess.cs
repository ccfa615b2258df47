using System;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.IO;
using System.Collections.Generic;
using System.Security.AccessControl;

namespace CommonServices
{
    public class UNCAccess
    {
        private enum LoginState
        {
            LoggedOut,
            LoggedIn
        }
        private LoginState m_State = LoginState.LoggedOut;
        /// <summary>
        /// Owned by this instance from Login until Logout; nothing else closes it.
        /// </summary>
        private IntPtr m_UserToken = IntPtr.Zero;                          // must call CloseHandle() on destroy (or memory leak)
        private WindowsImpersonationContext m_Impersonation = null;

        private const int LOGON32_LOGON_INTERACTIVE = 2;
        private const int LOGON32_LOGON_NETWORK = 3;
        private const int LOGON32_LOGON_NEW_CREDENTIALS = 9;
        private const int LOGON32_PROVIDER_DEFAULT = 0;
        private const int LOGON32_PROVIDER_WINNT50 = 3;
        private const int LOGON32_PROVIDER_WINNT40 = 2;
        private const int LOGON32_PROVIDER_WINNT35 = 1;

        #region DLL Imports

        /*Note: could also use SafeTokenHandle here */
        [DllImport("advapi32.DLL", SetLastError = true)]
        private static extern bool LogonUser(string lpszUsername, string lpszDomain, string lpszPassword,
            int dwLogonType, int dwLogonProvider, ref IntPtr phToken);

        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        private unsafe static extern int FormatMessage(int dwFlags, ref IntPtr lpSource,
            int dwMessageId, int dwLanguageId, ref String lpBuffer, int nSize, IntPtr* Arguments);


        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool CloseHandle(IntPtr handle);

        [DllImport("advapi32.DLL", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool DuplicateToken(IntPtr existingTokenHandle,
            int SECURITY_IMPERSONATION_LEVEL, ref IntPtr duplicateTokenHandle);

        #endregion DLL Imports

        /// <summary>
        /// Undo must run before the token is closed, and the token must be closed exactly once; a
        /// second call with the same handle would close a handle that may already be reused.
        /// </summary>
        private static void UndoImpersonation(IntPtr p_Token, WindowsImpersonationContext Impersonator)
        {
            // Undo the impersonation.
            Impersonator.Undo();

            // A failed CloseHandle throws after Undo has already restored the thread identity.
            if (!CloseHandle(p_Token))
            {
                ReportError();
            }
        }

        private static void Impersonate(string Username, string Password, string domain, out IntPtr p_Token, out WindowsImpersonationContext Impersonator)
        {
            //create token
            p_Token = IntPtr.Zero;
            // A new-credentials logon keeps the local identity and uses the given account only for
            // outbound network access, so UNC shares see the supplied user.
            if (!LogonUser(Username, domain, Password, LOGON32_LOGON_NEW_CREDENTIALS, LOGON32_PROVIDER_WINNT50, ref p_Token))
            {
                ReportError();
            }
            //create a user identity by using a token
            WindowsIdentity User = new WindowsIdentity(p_Token);
            // Impersonation applies to the calling thread only; every file call that must run as
            // the share user has to happen on this thread before Undo.
            Impersonator = User.Impersonate();
        }

        /// <summary>
        /// Copies a file from UNC source path to UNC Dest path overwriting the target file if it exists on the destination
        /// </summary>
        /// <param name="Username"></param>
        /// <param name="Password"></param>
        /// <param name="domain"></param>
        /// <param name="UNCSource"></param>
        /// <param name="UNCDest"></param>
        public static void CopyFile(string Username, string Password, string domain, string UNCSource, string UNCDest)
        {
            IntPtr p_Token;
            WindowsImpersonationContext Impersonator;
            // Impersonate runs before the try, so if logon fails there is nothing to undo and the
            // exception propagates directly.
            Impersonate(Username, Password, domain, out p_Token, out Impersonator);
            try
            {
                // The third argument overwrites an existing destination file.
                File.Copy(UNCSource, UNCDest, true);
            }
            finally
            {
                UndoImpersonation(p_Token, Impersonator);
            }
        }

        /// <summary>
        /// Only one login per instance; call Logout before logging in again. On failure inside
        /// Impersonate the state stays LoggedOut.
        /// </summary>
        public void Login(string Username, string Password, string domain)
        {
            if (m_State != LoginState.LoggedOut)
            {
                throw new Exception(Resources.AlreadyImpersonated);
            }

            Impersonate(Username, Password, domain, out m_UserToken, out m_Impersonation);
            m_State = LoginState.LoggedIn;
        }

        /// <summary>
        /// Recursively retrieve all files that end with any extension on the fileFilters list under a folder.
        /// </summary>
        /// <param name="Path"></param>
        /// <param name="fileFilters"></param>
        /// <param name="bRecurseSubFolders"></param>
        private static void GetFileListing(string Path, List<string> fileFilters, ref List<FileInfo> fileListing, bool bRecurseSubFolders)
        {
            DirectoryInfo directory = new DirectoryInfo(Path);

            foreach (string searchPattern in fileFilters)
            {
                // Each filter is a GetFiles search pattern such as "*.mp3"; a file matching two
                // filters is added twice. An empty filter list yields no files.
                fileListing.AddRange(directory.GetFiles(searchPattern));
            }

            // while we're here, let's recurse folders as well.
            if (bRecurseSubFolders)
            {
                // Recursion follows every subfolder depth-first; an unreadable folder throws and
                // ends the whole listing.
                DirectoryInfo[] subFolders = directory.GetDirectories();
                for (int i = 0; i < subFolders.Length; i++)
                {
                    GetFileListing(subFolders[i].FullName, fileFilters, ref fileListing, bRecurseSubFolders);
                }
            }
        }

        /// <summary>
        /// Retrieve a list of files that end with an extension on the fileFilters list.
        /// </summary>
        /// <param name="UNCPath"></param>
        /// <param name="fileFilters"></param>
        /// <param name="bRecurseSubFolders"></param>
        /// <returns></returns>
        public List<FileInfo> GetFileListing(string UNCPath, List<string> fileFilters, bool bRecurseSubFolders = true)
        {
            List<FileInfo> fileListing = new List<FileInfo>();
            GetFileListing(UNCPath, fileFilters, ref fileListing, bRecurseSubFolders);
            return fileListing;
        }
        /// <summary>
        /// Calling this when not logged in does nothing, so repeated calls are harmless.
        /// </summary>
        public void Logout()
        {
            if (m_State != LoginState.LoggedOut)
            {
                UndoImpersonation(m_UserToken, m_Impersonation);
                m_State = LoginState.LoggedOut;
            }
        }

        /// <summary>
        /// Retrieve a list of files that end with an extension on the fileFilters list.
        /// </summary>
        /// <param name="UNCPath"></param>
        /// <param name="Username"></param>
        /// <param name="Password"></param>
        /// <param name="domain"></param>
        /// <param name="fileFilters"></param>
        /// <returns></returns>
        public static List<FileInfo> GetFileListing(string UNCPath, List<string> fileFilters, string Username, string Password, string domain)
        {
            IntPtr p_Token;
            WindowsImpersonationContext Impersonator;
            Impersonate(Username, Password, domain, out p_Token, out Impersonator);
            List<FileInfo> fileListing = new List<FileInfo>();
            try
            {
                GetFileListing(UNCPath, fileFilters, ref fileListing, true);
            }
            finally
            {
                UndoImpersonation(p_Token, Impersonator);
            }
            return fileListing;

        }
        public static unsafe String GetErrorMessage(int errorCode)
        {
            const int FORMAT_MESSAGE_ALLOCATE_BUFFER = 0x00000100;
            const int FORMAT_MESSAGE_IGNORE_INSERTS = 0x00000200;
            const int FORMAT_MESSAGE_FROM_SYSTEM = 0x00001000;
            const int ERROR_BUFFER_SIZE = 50;


            int messageSize = 0;
            String lpMsgBuf = "";

            int dwFlags = FORMAT_MESSAGE_ALLOCATE_BUFFER | FORMAT_MESSAGE_FROM_SYSTEM |
                FORMAT_MESSAGE_IGNORE_INSERTS;

            IntPtr ptrlpSource = IntPtr.Zero;
            IntPtr ptrArguments = IntPtr.Zero;

            // Format the error message referenced by the system settings.
            messageSize = FormatMessage(dwFlags, ref ptrlpSource, errorCode, 0,
                ref lpMsgBuf, ERROR_BUFFER_SIZE, &ptrArguments);

            // Zero means no message exists for this code, for example an unknown error number.
            if (messageSize == 0)
            {
                throw new Exception(string.Format(Resources.ErrorFormattingMessage, errorCode));
            }

            return lpMsgBuf;
        }
        private static void ReportError()
        {
            // Must run straight after the failing Win32 call, since any other call in between can
            // overwrite the last error.
            throw new Exception(GetErrorMessage(Marshal.GetLastWin32Error()));
        }
    }
}
