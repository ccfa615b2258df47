/*
 * A command-line demo of the AccountInfo store, where the first argument picks the action. set
 * writes the credentials, and show reads back the stored fields and then calls the account
 * lookups, options and staff members. prompt and staff call the prompting members with a null
 * first argument. The exit code is 0 on success, 1 when show finds incomplete info, and 2 for an
 * unknown action.
 */
using System;
using AccountInfoLibrary;

namespace Examples
{
    /// <summary>
    /// account set &lt;user&gt; &lt;password&gt; | show | prompt | staff &lt;application&gt;
    /// </summary>
    public static class AccountExample
    {
        public static int Run(string[] args)
        {
            // An empty argument list becomes "", which falls to the usage branch instead of
            // indexing args[0].
            switch (args.Length > 0 ? args[0] : "")
            {
                case "set":
                    // set needs two more arguments and staff needs one. Missing ones throw
                    // IndexOutOfRangeException, which nothing here catches.
                    AccountInfo.UserName = args[1];
                    AccountInfo.Password_RawText = args[2];
                    Console.WriteLine("Stored. Encrypted password: " + AccountInfo.Password_Encrypted);
                    Console.WriteLine("Hash: " + AccountInfo.Password);
                    return 0;
                case "show":
                    Console.WriteLine("HasCompleteInfo: " + AccountInfo.HasCompleteInfo);
                    // The remaining calls need stored credentials, so show stops with exit code 1
                    // when they are incomplete.
                    if (!AccountInfo.HasCompleteInfo)
                        return 1;
                    Console.WriteLine("UserName: " + AccountInfo.UserName);
                    Console.WriteLine("AccountID: " + AccountInfo.AccountID);
                    // AccountID is printed before and after TryAutoUpdate so that any change made
                    // by that call shows up.
                    Console.WriteLine("TryAutoUpdate: " + AccountInfo.TryAutoUpdate() + ", AccountID now " + AccountInfo.AccountID);
                    // .Result blocks until the task finishes. A faulted task throws
                    // AggregateException, which is not caught here.
                    var info = AccountInfo.GetAccountInfo().Result;
                    Console.WriteLine("GetAccountInfo: " + (info.Success ? info.Data.BusinessName : "failed: " + info.ErrorMessage));
                    // When there is no time zone, ?. yields null, and the concatenation prints
                    // nothing after the label.
                    Console.WriteLine("CustomerTimeZone: " + AccountInfo.CustomerTimeZone?.Id);
                    var options = AccountInfo.GetAccountOptions();
                    // A null options object prints none. Otherwise each bmcs entry is shown as its
                    // id and status, joined with commas.
                    Console.WriteLine(options == null ? "GetAccountOptions: none" :
                        $"GetAccountOptions: AllowBMCAuthorizationOverride={options.AllowBMCAuthorizationOverride}, AllowVNCForever={options.AllowVNCForever}, " +
                        $"BlockAllVNC={options.BlockAllVNC}, RemoteSupportPolicy={options.RemoteSupportPolicy}, PlayerReloadTime={options.PlayerReloadTime}, " +
                        "bmcs=" + string.Join(", ", options.bmcs.ConvertAll(b => b.BMC_ID + " " + b.status)));
                    Console.WriteLine("GetAccountID: " + AccountInfo.GetAccountID());
                    Console.WriteLine("IsActiveStaff: " + AccountInfo.IsActiveStaff);
                    Console.WriteLine("GetStaffImageURL: " + AccountInfo.GetStaffImageURL());
                    return 0;
                case "prompt":
                    Console.WriteLine("PromptForInfo: " + AccountInfo.PromptForInfo(null));
                    Console.WriteLine("UserName: " + AccountInfo.UserName);
                    return 0;
                case "staff":
                    string userName;
                    // userName receives the out value, and it is printed whatever ShowStaffLogin
                    // returned.
                    Console.WriteLine("ShowStaffLogin: " + AccountInfo.ShowStaffLogin(null, args[1], out userName));
                    Console.WriteLine("UserName: " + userName);
                    return 0;
                default:
                    Console.Error.WriteLine("usage: account set <user> <password> | show | prompt | staff <application>");
                    return 2;
            }
        }
    }
}
