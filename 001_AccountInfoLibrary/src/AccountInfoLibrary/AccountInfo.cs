/*
 * Keeps the account's ID, user name and encrypted password under one registry key and wraps the
 * remote account services around them. Reads go to the LocalMachine hive first and fall back to
 * CurrentUser, while writes go to CurrentUser and then LocalMachine. Passwords are stored as
 * Base64 Rijndael ciphertext whose key and IV are derived from one constant. That ciphertext, with
 * the user name, is the credential passed to PlayerAccessService and LegacyService. TryAutoUpdate
 * re-encrypts a stored password that no longer decrypts and then refreshes the stored account ID
 * from the service.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Win32;

using LegacyWebService;
using PlayerAccountAccess;

namespace AccountInfoLibrary
{
    public static class AccountInfo
    {
        /// <summary>
        /// Subkey path used by every registry read and write here, in both the LocalMachine and
        /// CurrentUser hives.
        /// </summary>
        private const string infoRegKey = @"SOFTWARE\Northwind Signage\Account Info";
        /// <summary>
        /// Serves as the passphrase and salt for key derivation and as the suffix bytes in
        /// ComputeHash, so changing it makes every stored password undecryptable and changes every
        /// hash.
        /// </summary>
        private const string encryptKey = @"<ENCRYPTION_KEY>";
        public static bool HasAccountID
        {
            // The AccountID getter yields Guid.Empty for a missing, unreadable or malformed value,
            // so all of those read as false.
            get { return AccountID != Guid.Empty; }
        }
        public static bool HasPassword
        {
            // Only checks that ciphertext is present, not that it decrypts.
            get { return !string.IsNullOrEmpty(Password_Encrypted); }
        }
        public static bool HasUserName
        {
            get
            {
                string currentName = UserName;
                // Traced: "abc" splits to ["abc"], giving true; "" gives zero entries and is
                // empty, giving false; ".1" gives zero entries but is not empty, giving true. The
                // result is true exactly when the name is non-empty.
                return  (currentName.Split(new string[] { ".1" }, StringSplitOptions.RemoveEmptyEntries).Length > 0 ||
                        !string.IsNullOrEmpty(currentName));
            }
        }
        public static bool HasCompleteInfo
        {
            get
            {
                try
                {
                    // The second branch accepts a user name plus non-empty ciphertext without any
                    // account ID. Exceptions that escape the getters, such as registry access
                    // errors other than NullReferenceException, make this false.
                    return ((HasAccountID && HasPassword && HasUserName) || (HasUserName && Password_Encrypted != ""));
                } catch (Exception)
                {
                    return false;
                }
            }
        }
        public static bool PromptForInfo(IWin32Window owner = null)
        {
            // IsActiveStaff calls the service each time it is evaluated, so it is queried once for
            // the window and again after the dialog closes.
            System.Windows.Forms.DialogResult result = (new LoginWindow(IsActiveStaff, IsHeadlessHardware)).ShowDialog(owner);
            if(IsActiveStaff)
            {
                // Only active staff must answer Yes; for everyone else the dialog result is
                // ignored and true is returned.
                return result == DialogResult.Yes;
            } else
            {
                return true;
            }
        }
        /// <summary>
        /// A call with no arguments binds to this overload rather than the optional-parameter one,
        /// so neither the dialog result nor the staff check is reported back.
        /// </summary>
        public static void PromptForInfo()
        {
            (new LoginWindow(IsActiveStaff, IsHeadlessHardware)).ShowDialog();
        }


        public static Guid AccountID
        {
            get
            {
                try
                {
                    // Only LocalMachine is read; a missing key causes a NullReferenceException,
                    // which the catch below turns into Guid.Empty.
                    object retVal = Registry.LocalMachine.OpenSubKey(infoRegKey).GetValue("AccountID");
                    if (retVal == null)
                        return Guid.Empty;
                    else
                        return new Guid(retVal.ToString());
                } catch (Exception)
                {
                    return Guid.Empty;
                }
            }
            set
            {
                try
                {
                    // CurrentUser is written first, so a failure there skips the LocalMachine
                    // write. A failure at LocalMachine leaves only CurrentUser updated, and either
                    // failure is silently swallowed.
                    Registry.CurrentUser.CreateSubKey(infoRegKey).SetValue("AccountID", value);
                    Registry.LocalMachine.CreateSubKey(infoRegKey).SetValue("AccountID", value);
                } catch (Exception)
                { }
            }
        }
        public static string UserName
        {
            get
            {
                try
                {
                    // A missing subkey or value makes GetValue or ToString throw
                    // NullReferenceException, which switches the read to the CurrentUser hive.
                    return Registry.LocalMachine.OpenSubKey(infoRegKey).GetValue("UserName").ToString();
                } catch (NullReferenceException)
                {
                    // An empty machine name makes OpenRemoteBaseKey open the local CurrentUser
                    // hive.
                    RegistryKey staffKey = RegistryKey.OpenRemoteBaseKey(RegistryHive.CurrentUser, "");
                    if (staffKey == null)
                        return "";
                    RegistryKey nameKey = staffKey.OpenSubKey(infoRegKey, true);
                    // A missing subkey or value in the fallback hive yields "" rather than null.
                    if (nameKey == null)
                        return "";
                    object retVal = nameKey.GetValue("UserName");
                    if (retVal == null)
                        return "";
                    else
                        return retVal.ToString();
                }
            }
            set
            {
                try
                {
                    Registry.CurrentUser.CreateSubKey(infoRegKey).SetValue("UserName", value);
                    Registry.LocalMachine.CreateSubKey(infoRegKey).SetValue("UserName", value);
                }
                catch (Exception) { }
            }
        }
        public static string Password_RawText
        {
            get
            {
                try
                {
                    // Reads the LocalMachine ciphertext and decrypts it. A CryptographicException,
                    // meaning the ciphertext does not decrypt with the current key, yields "",
                    // which TryAutoUpdate treats as the signal to re-encrypt.
                    return DecryptPassword(Registry.LocalMachine.OpenSubKey(infoRegKey).GetValue("Password").ToString());
                } catch (NullReferenceException)
                {
                    RegistryKey staffKey = RegistryKey.OpenRemoteBaseKey(RegistryHive.CurrentUser, "");
                    if (staffKey == null)
                        return "";
                    RegistryKey passKey = staffKey.OpenSubKey(infoRegKey, true);
                    if (passKey == null)
                        return "";
                    object retVal = passKey.GetValue("Password");
                    if (retVal == null)
                        return "";
                    else
                        return DecryptPassword(retVal.ToString());
                } catch (CryptographicException)
                {
                    // saved in the original encryption, which TryAutoUpdate replaces
                    return "";
                }
            }
            set
            {
                try
                {
                    // Key and IV are fixed, so both hives receive identical ciphertext for the
                    // same password.
                    Registry.CurrentUser.CreateSubKey(infoRegKey).SetValue("Password", EncryptPassword(value));
                    Registry.LocalMachine.CreateSubKey(infoRegKey).SetValue("Password", EncryptPassword(value));
                }
                catch (Exception)
                { }
            }
        }
        /// <summary>
        /// Returns the stored Base64 ciphertext without decrypting it; this is the form sent to the
        /// services as the credential.
        /// </summary>
        public static string Password_Encrypted
        {
            get
            {
                try
                {
                    return Registry.LocalMachine.OpenSubKey(infoRegKey).GetValue("Password").ToString();
                }
                catch (NullReferenceException)
                {
                    RegistryKey staffKey = RegistryKey.OpenRemoteBaseKey(RegistryHive.CurrentUser, "");
                    if (staffKey == null)
                        return "";
                    RegistryKey passKey = staffKey.OpenSubKey(infoRegKey, true);
                    if (passKey == null)
                        return "";
                    object retVal = passKey.GetValue("Password");
                    if (retVal == null)
                        return "";
                    else
                        return retVal.ToString();
                }
            }
        }
        public static string Password
        {
            get
            {
                // If decryption fails, this is the hash of "".
                return ComputeHash(Password_RawText);
            }
        }
        /// <summary>
        /// Returns Base64(MD5(plainText bytes followed by key bytes) followed by key bytes). For a
        /// k-byte key the result holds 16 + k bytes, since an MD5 digest is always 16 bytes.
        /// </summary>
        public static string ComputeHash(string plainText)
        {
            // get the bytes for the encryption key and plain text
            byte[] passwordBytes = System.Text.Encoding.UTF8.GetBytes(encryptKey);
            byte[] plainTextBytes = System.Text.Encoding.UTF8.GetBytes(plainText);

            // Now append the password bytes to the end of the plain text
            // size the combined byte array
            byte[] inputBytes = new byte[plainTextBytes.Length + passwordBytes.Length];

            // copy the initial array (plain text)
            for (int i = 0; i < plainTextBytes.Length; i += 1)
            {
                inputBytes[i] = plainTextBytes[i];
            }

            // now add the password bytes to the end
            for (int i = 0; i < passwordBytes.Length; i += 1)
            {
                inputBytes[plainTextBytes.Length + i] = passwordBytes[i];
            }

            // compute the MD5 hash
            MD5 sec = MD5.Create();
            byte[] hashedBytes = sec.ComputeHash(inputBytes);

            // combine the keys for final encryption hash
            byte[] finalBytes = new byte[hashedBytes.Length + passwordBytes.Length];
            for (int i = 0; i < hashedBytes.Length; i += 1)
            {
                finalBytes[i] = hashedBytes[i];
            }
            for (int i = 0; i < passwordBytes.Length; i += 1)
            {
                finalBytes[hashedBytes.Length + i] = passwordBytes[i];
            }

            return Convert.ToBase64String(finalBytes);
        }

        public static string EncryptPassword(string plainText)
        {
            // ASCII encoding turns each non-ASCII character into '?', so such characters do not
            // survive an encrypt and decrypt round trip.
            byte[] plainTextBytes = System.Text.Encoding.ASCII.GetBytes(plainText);
            MemoryStream ms = new MemoryStream();
            // The key text is both the passphrase and the salt, so derivation is deterministic and
            // equal plaintexts give equal ciphertexts.
            PasswordDeriveBytes secretKey = new PasswordDeriveBytes(encryptKey, System.Text.Encoding.ASCII.GetBytes(encryptKey));
            Rijndael alg = Rijndael.Create();
            // The two GetBytes calls continue one derived stream: the first 32 bytes form the key
            // and the next 16 the IV. DecryptPassword must request them in the same order. With
            // the default 128-bit block and PKCS7 padding, n plaintext bytes become 16*(n/16+1)
            // bytes; for example, 5 bytes become 16 and 16 bytes become 32.
            CryptoStream cs = new CryptoStream(ms, alg.CreateEncryptor(secretKey.GetBytes(32), secretKey.GetBytes(16)), CryptoStreamMode.Write);
            cs.Write(plainTextBytes, 0, plainTextBytes.Length);
            // Closing the CryptoStream writes the final padded block into ms; ToArray still works
            // on the closed MemoryStream.
            cs.Close();
            return Convert.ToBase64String(ms.ToArray());
        }
        public static string DecryptPassword(string encryptedText)
        {
            // Input that is not Base64 raises FormatException, which the Password_RawText getter
            // does not catch.
            var encryptedData = Convert.FromBase64String(encryptedText);
            MemoryStream decryptor = new MemoryStream(encryptedData);
            PasswordDeriveBytes secretkey = new PasswordDeriveBytes(encryptKey, System.Text.Encoding.ASCII.GetBytes(encryptKey));
            Rijndael alg = Rijndael.Create();
            CryptoStream cs = new CryptoStream(decryptor, alg.CreateDecryptor(secretkey.GetBytes(32), secretkey.GetBytes(16)), CryptoStreamMode.Read);

            // Padding only adds bytes, so the ciphertext length is an upper bound for the
            // plaintext, and decryptedCount trims the result to the real length.
            var decryptedData = new byte[encryptedData.Length];
            var decryptedCount = cs.Read(decryptedData, 0, decryptedData.Length);
            cs.Close();
            decryptor.Close();

            return System.Text.Encoding.ASCII.GetString(decryptedData, 0, decryptedCount);
        }


        public static bool ShowStaffLogin(IWin32Window owner, string application, out string userName)
        {
            userName = null;

            // A null reply leaves staff null, and the window receives null instead of an empty
            // list.
            List<UserNameAndBusinessName> users = PlayerAccessService.GetUsersInAccount(AccountInfo.AccountID, AccountInfo.UserName, AccountInfo.Password_Encrypted);
            List<KeyValuePair<string, string>> staff = null;
            if (users != null)
            {
                staff = new List<KeyValuePair<string, string>>();
                foreach (var user in users)
                {
                    staff.Add(new KeyValuePair<string, string>(user.username, user.business_name));
                }
            }

            // Show LoginWindow
            using (var loginWindow = new StaffLoginWindow(application, staff))
            if (loginWindow.ShowDialog(owner) == DialogResult.OK)
            {
                // userName stays null unless the window returns OK.
                userName = loginWindow.UserName;
                return true;
            }
            else
            {
                return false;
            }
        }
        public static bool IsActiveStaff
        {
            get
            {
                List<UserNameAndBusinessName> users = PlayerAccessService.GetUsersInAccount(AccountInfo.AccountID, AccountInfo.UserName, AccountInfo.Password_Encrypted);
                if (users != null)
                {
                    // Exact, case-sensitive match; the lambda re-reads the UserName registry value
                    // for each user it checks.
                    return users.Any(c => c.username == AccountInfo.UserName);
                } else
                {
                    return false;
                }
            }
        }
        public static bool IsHeadlessHardware
        {
            get
            {
                // Constant false, so callers always take the non-headless path and LoginWindow
                // always receives false.
                return false;
            }
        }
        public static TimeZoneInfo CustomerTimeZone
        {
            get
            {
                return PlayerAccessService.GetAccountTimeZone();
            }
        }
        public static string GetStaffImageURL()
        {
            // Builds the image location from the stored account ID, so an unset ID gives
            // Guid.Empty's text.
            return PlayerAccessService.GetUserImageURL("webimages", AccountInfo.AccountID.ToString(), "logo.png");
        }

        /// <summary>
        /// Each GetAccountInfo overload funnels into the four-argument one. Stored credentials are
        /// read when the call is made, and a missing timeout becomes Timeout.Infinite, which is -1
        /// ms.
        /// </summary>
        public static async Task<PlayerAccountAuthorizationSDK.ApiResponse<PlayerAccountAuthorizationSDK.GetAccountInfoResult>> GetAccountInfo(CancellationToken cancellationToken = default)
        {
            return await GetAccountInfo(
                AccountInfo.UserName,
                AccountInfo.Password_Encrypted,
                cancellationToken);
        }
        public static async Task<PlayerAccountAuthorizationSDK.ApiResponse<PlayerAccountAuthorizationSDK.GetAccountInfoResult>> GetAccountInfo(TimeSpan wsTimeout, CancellationToken cancellationToken)
        {
            return await GetAccountInfo(
                AccountInfo.UserName,
                AccountInfo.Password_Encrypted,
                wsTimeout,
                cancellationToken);
        }
        public static async Task<PlayerAccountAuthorizationSDK.ApiResponse<PlayerAccountAuthorizationSDK.GetAccountInfoResult>> GetAccountInfo(string userName, string password_encrypted, CancellationToken cancellationToken)
        {
            return await GetAccountInfo(
                userName,
                password_encrypted,
                TimeSpan.FromMilliseconds(Timeout.Infinite),
                cancellationToken);
        }
        public static async Task<PlayerAccountAuthorizationSDK.ApiResponse<PlayerAccountAuthorizationSDK.GetAccountInfoResult>> GetAccountInfo(string userName, string passwordEncrypted, TimeSpan wsTimeout, CancellationToken cancellationToken)
        {
            return await PlayerAccessService.GetPlayerAccountInfoAsync(
                userName,
                passwordEncrypted,
                wsTimeout,
                cancellationToken);
        }
        /// <summary>
        /// Library-owned copy of one BMC entry from the options LegacyService returns.
        /// </summary>
        public class BMCInfo
        {
            public string BMC_ID;
            
            public string status;
        }
        /// <summary>
        /// Mirrors LegacyService's account options; the constructor creates bmcs empty, so it is
        /// not null after construction.
        /// </summary>
        public class AccountOptions
        {
            public bool AllowBMCAuthorizationOverride;


            public bool AllowVNCForever;


            public bool BlockAllVNC;


            public string RemoteSupportPolicy;


            public TimeSpan PlayerReloadTime;

            public List<BMCInfo> bmcs;

            public AccountOptions()
            {
                bmcs = new List<BMCInfo>();
            }
        }
        public static AccountInfo.AccountOptions GetAccountOptions()
        {
            // Uses the stored credentials; a null reply from the service is passed on as null.
            var options = LegacyService.GetAccountOptions(AccountInfo.AccountID, AccountInfo.UserName, AccountInfo.Password_Encrypted);
            if (options is null)
                return null;

            AccountInfo.AccountOptions retOptions = new AccountInfo.AccountOptions();
            retOptions.AllowBMCAuthorizationOverride = options.AllowBMCAuthorizationOverride;
            retOptions.AllowVNCForever = options.AllowVNCForever;
            retOptions.BlockAllVNC = options.BlockAllVNC;
            retOptions.RemoteSupportPolicy = options.RemoteSupportPolicy;
            retOptions.PlayerReloadTime = options.PlayerReloadTime;
            // Add BMC Info
            foreach (var bmc in options.bmcs)
            {
                // Each entry is copied into a new BMCInfo, so the returned list shares no objects
                // with the service result.
                var info = new AccountInfo.BMCInfo()
                {
                    BMC_ID = bmc.BMC_ID,
                    status = bmc.status
                };
                retOptions.bmcs.Add(info);
            }

            return retOptions;
        }

        public static Guid? GetAccountID()
        {
            // Without complete info the service is not called; any exception from the service also
            // yields null.
            if (!AccountInfo.HasCompleteInfo)
                return null;

            try
            {
                return LegacyService.GetAccountID(AccountInfo.UserName, AccountInfo.Password_Encrypted);
            } catch (Exception)
            {
                return null;
            }
        }
        public static bool TryAutoUpdate()
        {
            // No timeout is applied to the web-service call.
            return TryAutoUpdate(TimeSpan.FromMilliseconds(Timeout.Infinite));

        }
        public static bool TryAutoUpdate(TimeSpan wsTimeout)
        {
            // True whenever the info is complete, even if both steps below fail, since failures
            // are only written to the console. Otherwise it returns false and changes nothing.
            if (AccountInfo.HasCompleteInfo)
            {
                try
                {
                    // Runs before the account ID refresh so that the refresh sends the rewritten
                    // ciphertext. The stored ciphertext goes to GetPassword; the reply is
                    // decrypted with the current key, re-encrypted and written back to
                    // LocalMachine only, leaving the CurrentUser copy unchanged.
                    if(string.IsNullOrEmpty(AccountInfo.Password_RawText))
                    {
                        // This account uses the original encryption password; replace it to function with this library
                        using (var upgradeKey = RegistryKey.OpenRemoteBaseKey(RegistryHive.LocalMachine, "") ?? throw new Exception("Registry subkey was not found."))
                        using (var passwordKey = upgradeKey.OpenSubKey(infoRegKey, true) ?? throw new Exception("Registry subkey was not found."))
                        {
                            // A missing value raises NullReferenceException here, which the catch
                            // below logs.
                            string savedPassword = passwordKey.GetValue("Password").ToString();
                            passwordKey.SetValue("Password", AccountInfo.EncryptPassword(AccountInfo.DecryptPassword(PlayerAccessClient.Create(false).GetPassword(wsTimeout, AccountInfo.UserName, savedPassword))));
                        }
                    }
                }
                catch(Exception ex)
                {
                    Console.WriteLine($"Unable to repair account credentials from the original hash to the new hash: {ex}");
                }

                try
                {
                    if(!AccountInfo.IsHeadlessHardware)
                    {
                        Guid? currentAcctID = AccountInfo.GetAccountID();
                        // A null result, from incomplete info or a service failure, keeps the
                        // current ID. Otherwise the setter rewrites both hives even when the ID is
                        // unchanged.
                        AccountInfo.AccountID = currentAcctID ?? AccountInfo.AccountID;
                    }
                } catch (Exception ex)
                {
                    Console.WriteLine($"Unable to update account ID value: {ex.Message}");
                }

                return true;
            }
            return false;
        }
    }
}
