/*
 * Runs a file operation under another account's credentials through UNCAccess. copy uses the
 * static CopyFile with user, password, domain, source and destination. list logs in on an
 * instance, prints the full name and length of each matching file, and logs out. Any exception
 * prints failed and gives exit code 1.
 */
using System;
using System.Linq;
using CommonServices;

namespace Examples
{
    /// <summary>
    /// unc copy &lt;user&gt; &lt;password&gt; &lt;domain&gt; &lt;source&gt; &lt;dest&gt; and
    /// unc list &lt;user&gt; &lt;password&gt; &lt;domain&gt; &lt;folder&gt; &lt;filter&gt;…: copies or lists as that user.
    /// </summary>
    public static class UncExample
    {
        public static int Run(string[] args)
        {
            // Both commands need at least six arguments, so list always gets at least one filter,
            // while copy takes exactly six. Any first word other than copy or list is a usage
            // error.
            if (args.Length < 6 || (args[0] == "copy" && args.Length != 6) || (args[0] != "copy" && args[0] != "list"))
            {
                Console.Error.WriteLine("usage: unc copy <user> <password> <domain> <source> <dest> | unc list <user> <password> <domain> <folder> <filter>...");
                return 2;
            }
            try
            {
                if (args[0] == "copy")
                {
                    UNCAccess.CopyFile(args[1], args[2], args[3], args[4], args[5]);
                    Console.WriteLine("copied " + args[4] + " to " + args[5] + " as " + args[1]);
                    return 0;
                }
                var access = new UNCAccess();
                access.Login(args[1], args[2], args[3]);
                // The finally block makes Logout run even when the listing throws, before the
                // outer catch reports the error.
                try
                {
                    // Every argument after the folder becomes one filter in the list.
                    foreach (var file in access.GetFileListing(args[4], args.Skip(5).ToList()))
                        Console.WriteLine(file.FullName + " " + file.Length);
                }
                finally
                {
                    access.Logout();
                }
                return 0;
            }
            catch (Exception ex)
            {
                Console.WriteLine("failed: " + ex.Message);
                return 1;
            }
        }
    }
}
