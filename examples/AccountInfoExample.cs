/*
 * Looks up an account through AccountInfoService with the given credentials. On failure it prints
 * the status code, error id and message; on success it prints the business name, time zone and
 * staff flag. An optional third argument names a Permissions member to test. The exit code is 2
 * for a usage error, 1 for a failed lookup or any exception, and 0 otherwise.
 */
using System;
using PlayerAccountAuthorizationSDK;

namespace Examples
{
    /// <summary>
    /// account-info &lt;user&gt; &lt;password&gt; [permission]: the account of these credentials from the
    /// account info service (PlayerAccountApiUrl_1).
    /// </summary>
    public static class AccountInfoExample
    {
        public static int Run(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: account-info <user> <password> [permission]");
                return 2;
            }
            try
            {
                // The two trailing strings identify this caller. .Result blocks, and a failure
                // inside the task arrives as AggregateException.
                var result = new AccountInfoService().GetAccountInfo(args[0], args[1], "Examples", "account-info").Result;
                if (!result.Success)
                {
                    Console.WriteLine($"Failed: {(int)result.StatusCode} ErrorId={result.ErrorId} ErrorMessage={result.ErrorMessage}");
                    Console.WriteLine("IsUserValid: " + result.IsUserValid());
                    return 1;
                }
                Console.WriteLine("BusinessName: " + result.Data.BusinessName);
                Console.WriteLine("TimeZone: " + result.Data.TimeZone);
                Console.WriteLine("IsActiveStaff: " + result.Data.IsActiveStaff);
                Console.WriteLine("IsUserValid: " + result.IsUserValid());
                if (args.Length > 2)
                {
                    // The name is matched ignoring case. An unknown name throws ArgumentException,
                    // which the catch below turns into exit code 1.
                    var permission = (Permissions)Enum.Parse(typeof(Permissions), args[2], true);
                    // HasPermission can give null, which is printed as the word null.
                    Console.WriteLine($"HasPermission({permission.EnumMemberToString()}): {result.Data.HasPermission(permission)?.ToString() ?? "null"}");
                }
                return 0;
            }
            catch (Exception ex)
            {
                // GetBaseException unwraps the AggregateException from .Result so that the
                // innermost message is shown.
                Console.WriteLine("Error: " + ex.GetBaseException().Message);
                return 1;
            }
        }
    }
}
