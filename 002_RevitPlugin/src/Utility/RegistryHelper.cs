/*
 * Stores and reads the plugin's per-user settings under HKEY_CURRENT_USER subkeys: login values
 * (token, domain, user name, host, user ID, SSO flag), a downloaded file's name, path and
 * last-modified text, two user slots holding an email with CRM and GA flags, and a
 * browser-emulation entry for an executable. Each method opens its subkey with CreateSubKey, which
 * creates the subkey when absent, does its reads or writes, and closes the key before returning.
 * Reads that fail inside a try yield a default value, and the Write and RemoveUser methods return
 * false on failure. Security, access and I/O exceptions are passed to LogManager first. Only the
 * device ID is cached, in a static field that every instance shares.
 */
#region

using System;
using System.Collections.Generic;
using System.IO;
using System.Security;
using System.Security.AccessControl;
using Microsoft.Win32;

#endregion

namespace RevitPlugin.Utility
{
    /// <summary>
    /// Has no instance state; every member works through the registry or the static device ID, so
    /// any object returned by Instance behaves the same.
    /// </summary>
    internal class RegistryHelper
    {
        #region Private Properties

        /// <summary>
        /// Starts as a random GUID each time the type is initialized. GetDeviceId replaces it once
        /// it reads a stored, non-empty ID. The random value is never written to the registry here,
        /// so without a stored ID each process reports a different one.
        /// </summary>
        private static string _deviceId = Guid.NewGuid().ToString();

        #endregion

        #region Constructors

        private RegistryHelper()
        {
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Returns a new object on every access, not a shared one. This works because the class has
        /// no instance fields, but two results of Instance are never reference-equal.
        /// </summary>
        public static RegistryHelper Instance
        {
            get { return new RegistryHelper(); }
        }

        public string GetDeviceId()
        {
            // CreateSubKey runs before the try, so a failure to open or create the key reaches the
            // caller instead of the log. The same holds for every getter below.
            RegistryKey registryKey = Registry.CurrentUser.CreateSubKey(StringResources.credentialStorage);
            var deviceId = string.Empty;

            // Inside the try, security, access and I/O errors are logged. Any other exception is
            // dropped silently by the bare catch.
            try
            {
                // When the value is missing, GetValue returns null and ToString throws
                // NullReferenceException. The bare catch swallows it, and _deviceId keeps its
                // previous value.
                deviceId = registryKey.GetValue(StringResources.deviceId).ToString();

                // An empty stored value does not replace the cached ID, so a blank registry entry
                // still yields the random GUID.
                if (!string.IsNullOrEmpty(deviceId))
                {
                    _deviceId = deviceId;
                }
            }
            catch (SecurityException ex)
            {
                LogManager.Instance.AddExceptionInLog(ex);
            }
            catch (UnauthorizedAccessException ex)
            {
                LogManager.Instance.AddExceptionInLog(ex);
            }
            catch (IOException ex)
            {
                LogManager.Instance.AddExceptionInLog(ex);
            }
            catch
            {
            }
            finally
            {
                // Closing in finally releases the handle on every path, including the swallowed
                // exceptions.
                registryKey.Close();
            }

            // Keeps the returned ID non-empty whatever happened above.
            if (string.IsNullOrEmpty(_deviceId))
            {
                _deviceId = Guid.NewGuid().ToString();
            }

            return _deviceId;
        }

        public string GetDomain()
        {
            RegistryKey registryKey = Registry.CurrentUser.CreateSubKey(StringResources.credentialStorage);
            string domain = "";

            try
            {
                // A missing value ends in the bare catch and leaves domain as the empty string.
                // Callers therefore cannot tell a value that was never stored from a read error.
                domain = registryKey.GetValue(StringResources.domainKey).ToString();
            }
            catch (SecurityException ex)
            {
                LogManager.Instance.AddExceptionInLog(ex);
            }
            catch (UnauthorizedAccessException ex)
            {
                LogManager.Instance.AddExceptionInLog(ex);
            }
            catch (IOException ex)
            {
                LogManager.Instance.AddExceptionInLog(ex);
            }
            catch
            {
            }
            finally
            {
                registryKey.Close();
            }

            return domain;
        }

        public string GetHost()
        {
            RegistryKey registryKey = Registry.CurrentUser.CreateSubKey(StringResources.credentialStorage);
            string host = "";

            try
            {
                // Reads a value named literally "host" rather than a name from StringResources. A
                // writer must use that exact name, for example as a key passed to
                // WriteTokenValues.
                host = registryKey.GetValue("host").ToString();
            }
            catch (SecurityException ex)
            {
                LogManager.Instance.AddExceptionInLog(ex);
            }
            catch (UnauthorizedAccessException ex)
            {
                LogManager.Instance.AddExceptionInLog(ex);
            }
            catch (IOException ex)
            {
                LogManager.Instance.AddExceptionInLog(ex);
            }
            catch
            {
            }
            finally
            {
                registryKey.Close();
            }

            return host;
        }

        public string GetToken()
        {
            RegistryKey registryKey = Registry.CurrentUser.CreateSubKey(StringResources.credentialStorage);
            string token = "";

            try
            {
                // After RemoveUser this returns the empty string that RemoveUser wrote, which is
                // the same result as when the value was never set.
                token = registryKey.GetValue(StringResources.tokenKey).ToString();
            }
            catch (SecurityException ex)
            {
                LogManager.Instance.AddExceptionInLog(ex);
            }
            catch (UnauthorizedAccessException ex)
            {
                LogManager.Instance.AddExceptionInLog(ex);
            }
            catch (IOException ex)
            {
                LogManager.Instance.AddExceptionInLog(ex);
            }
            catch
            {
            }
            finally
            {
                registryKey.Close();
            }

            return token;
        }

        public string GetUserName()
        {
            RegistryKey registryKey = Registry.CurrentUser.CreateSubKey(StringResources.credentialStorage);
            string userName = "";

            try
            {
                // Returns the name stored by WriteCredentials. RemoveUser resets it to empty.
                userName = registryKey.GetValue(StringResources.userName).ToString();
            }
            catch (SecurityException ex)
            {
                LogManager.Instance.AddExceptionInLog(ex);
            }
            catch (UnauthorizedAccessException ex)
            {
                LogManager.Instance.AddExceptionInLog(ex);
            }
            catch (IOException ex)
            {
                LogManager.Instance.AddExceptionInLog(ex);
            }
            catch
            {
            }
            finally
            {
                registryKey.Close();
            }

            return userName;
        }

        public long GetUserID()
        {
            RegistryKey registryKey = Registry.CurrentUser.CreateSubKey(StringResources.credentialStorage);
            // -1 is the result when the value is missing, non-numeric or unreadable.
            long userId = -1;

            try
            {
                // Convert.ToInt64 parses the stored text: "42" gives 42, while "abc" or "" throws
                // FormatException. A missing value throws in ToString. Both cases land in the bare
                // catch, and the method returns -1.
                userId = Convert.ToInt64(registryKey.GetValue("userId").ToString());
            }
            catch (SecurityException ex)
            {
                LogManager.Instance.AddExceptionInLog(ex);
            }
            catch (UnauthorizedAccessException ex)
            {
                LogManager.Instance.AddExceptionInLog(ex);
            }
            catch (IOException ex)
            {
                LogManager.Instance.AddExceptionInLog(ex);
            }
            catch
            {
            }
            finally
            {
                registryKey.Close();
            }

            return userId;
        }

        public string GetDwnldName()
        {
            // Opens the download-info subkey, not the credentials one; WriteDownloadInfo and
            // WriteLastModified fill it.
            RegistryKey registryKey = Registry.CurrentUser.CreateSubKey(StringResources.dwnldFileInfoStorage);
            string name = "";

            try
            {
                name = registryKey.GetValue(StringResources.dwnldName).ToString();
            }
            catch (SecurityException ex)
            {
                LogManager.Instance.AddExceptionInLog(ex);
            }
            catch (UnauthorizedAccessException ex)
            {
                LogManager.Instance.AddExceptionInLog(ex);
            }
            catch (IOException ex)
            {
                LogManager.Instance.AddExceptionInLog(ex);
            }
            catch
            {
            }
            finally
            {
                registryKey.Close();
            }

            return name;
        }

        public string GetDwnldPath()
        {
            RegistryKey registryKey = Registry.CurrentUser.CreateSubKey(StringResources.dwnldFileInfoStorage);
            string path = "";

            try
            {
                // Returns the path exactly as WriteDownloadInfo stored it, with no check that it
                // exists on disk.
                path = registryKey.GetValue(StringResources.dwnldPath).ToString();
            }
            catch (SecurityException ex)
            {
                LogManager.Instance.AddExceptionInLog(ex);
            }
            catch (UnauthorizedAccessException ex)
            {
                LogManager.Instance.AddExceptionInLog(ex);
            }
            catch (IOException ex)
            {
                LogManager.Instance.AddExceptionInLog(ex);
            }
            catch
            {
            }
            finally
            {
                registryKey.Close();
            }

            return path;
        }

        public string GetLastModified()
        {
            RegistryKey registryKey = Registry.CurrentUser.CreateSubKey(StringResources.dwnldFileInfoStorage);
            string lastModified = "";

            try
            {
                // Returned as stored text with no parsing, in whatever format the caller of
                // WriteLastModified passed.
                lastModified = registryKey.GetValue(StringResources.lastModified).ToString();
            }
            catch (SecurityException ex)
            {
                LogManager.Instance.AddExceptionInLog(ex);
            }
            catch (UnauthorizedAccessException ex)
            {
                LogManager.Instance.AddExceptionInLog(ex);
            }
            catch (IOException ex)
            {
                LogManager.Instance.AddExceptionInLog(ex);
            }
            catch
            {
            }
            finally
            {
                registryKey.Close();
            }

            return lastModified;
        }

        public string GetSSO()
        {
            RegistryKey rk = Registry.CurrentUser.CreateSubKey(StringResources.credentialStorage);
            string sso = "";

            try
            {
                // RemoveUser sets this value to "0". Apart from that, only a WriteTokenValues call
                // can store it under this exact name.
                sso = rk.GetValue("ssoLogin").ToString();
            }
            catch (SecurityException ex)
            {
                LogManager.Instance.AddExceptionInLog(ex);
            }
            catch (UnauthorizedAccessException ex)
            {
                LogManager.Instance.AddExceptionInLog(ex);
            }
            catch (IOException ex)
            {
                LogManager.Instance.AddExceptionInLog(ex);
            }
            catch
            {
            }
            finally
            {
                rk.Close();
            }

            return sso;
        }

        public bool RemoveUser()
        {
            // Stays null until the key opens, so the finally block must test it before closing.
            RegistryKey registryKey = null;

            try
            {
                registryKey = Registry.CurrentUser.CreateSubKey(StringResources.credentialStorage);
                // Values are overwritten with empty strings instead of being deleted. The getters
                // then return "" through a normal read rather than through the exception path.
                registryKey.SetValue(StringResources.tokenKey, "");
                registryKey.SetValue(StringResources.domainKey, "");
                registryKey.SetValue(StringResources.userName, "");
                // The SSO flag is reset to the text "0"; host and userId are left unchanged.
                registryKey.SetValue("ssoLogin", "0");
                // Logged only after all four writes succeed. A failure midway leaves the earlier
                // values cleared and returns false.
                LogManager.Instance.UploadDownloadSuccessEntry(StringResources.credentialRemoved);
                return true;
            }
            catch (ArgumentNullException ex)
            {
                // Every branch logs the exception and returns false, so callers see the same
                // result whatever the cause.
                LogManager.Instance.AddExceptionInLog(ex);
                return false;
            }
            catch (SecurityException ex)
            {
                LogManager.Instance.AddExceptionInLog(ex);
                return false;
            }
            catch (UnauthorizedAccessException ex)
            {
                LogManager.Instance.AddExceptionInLog(ex);
                return false;
            }
            catch (IOException ex)
            {
                LogManager.Instance.AddExceptionInLog(ex);
                return false;
            }
            catch (Exception ex)
            {
                LogManager.Instance.AddExceptionInLog(ex);
                return false;
            }
            finally
            {
                // The key is null when creating it failed.
                registryKey?.Close();
            }
        }

        public bool WriteCredentials(string token, string domain, string username)
        {
            RegistryKey registryKey = null;

            try
            {
                registryKey = Registry.CurrentUser.CreateSubKey(StringResources.credentialStorage);
                // SetValue throws ArgumentNullException for a null value, so a null token, domain
                // or username makes the method return false. Values written before the null one
                // stay written.
                registryKey.SetValue(StringResources.tokenKey, token);
                registryKey.SetValue(StringResources.domainKey, domain);
                registryKey.SetValue(StringResources.userName, username);
                LogManager.Instance.UploadDownloadSuccessEntry(StringResources.credentialAdded);
                return true;
            }
            catch (ArgumentNullException ex)
            {
                LogManager.Instance.AddExceptionInLog(ex);
                return false;
            }
            catch (SecurityException ex)
            {
                LogManager.Instance.AddExceptionInLog(ex);
                return false;
            }
            catch (UnauthorizedAccessException ex)
            {
                LogManager.Instance.AddExceptionInLog(ex);
                return false;
            }
            catch (IOException ex)
            {
                LogManager.Instance.AddExceptionInLog(ex);
                return false;
            }
            catch (Exception ex)
            {
                LogManager.Instance.AddExceptionInLog(ex);
                return false;
            }
            finally
            {
                registryKey?.Close();
            }
        }

        public bool WriteTokenValues(Dictionary<string, string> values, string ssoLogin = "false")
        {
            RegistryKey registryKey = null;
            try
            {
                registryKey = Registry.CurrentUser.CreateSubKey(StringResources.credentialStorage);

                // Each pair is written as a string value named by its key, one at a time with no
                // rollback. If one write throws, earlier pairs remain and the method returns
                // false. A null dictionary throws NullReferenceException here, and the general
                // catch turns that into false.
                foreach (var keyValue in values)
                {
                    registryKey.SetValue(keyValue.Key, keyValue.Value);
                }

                // An empty dictionary writes nothing but still logs success and returns true.
                LogManager.Instance.UploadDownloadSuccessEntry(StringResources.credentialAdded);
                return true;
            }
            catch (ArgumentNullException ex)
            {
                LogManager.Instance.AddExceptionInLog(ex);
                return false;
            }
            catch (SecurityException ex)
            {
                LogManager.Instance.AddExceptionInLog(ex);
                return false;
            }
            catch (UnauthorizedAccessException ex)
            {
                LogManager.Instance.AddExceptionInLog(ex);
                return false;
            }
            catch (IOException ex)
            {
                LogManager.Instance.AddExceptionInLog(ex);
                return false;
            }
            catch (Exception ex)
            {
                LogManager.Instance.AddExceptionInLog(ex);
                return false;
            }
            finally
            {
                registryKey?.Close();
            }
        }

        /// <summary>
        /// Keeps two user slots, current and second. It puts userEmail with its CRM and GA flags in
        /// the current slot and moves the previous current user to the second slot.
        /// </summary>
        public void AddCurrentUser(string userEmail, bool CRM, bool GA)
        {
            // Both keys are opened before the try and closed together in finally.
            RegistryKey registryKey = Registry.CurrentUser.CreateSubKey(StringResources.CurrentUser);
            RegistryKey registrySecondKey = Registry.CurrentUser.CreateSubKey(StringResources.SecondUser);
            try
            {
                // A null or empty email changes nothing.
                if ((userEmail != null) && (userEmail != ""))
                {
                    // Convert.ToString returns an empty string for a missing value, so an empty
                    // current slot takes the else branch and nothing is moved.
                    string regUserEmail = Convert.ToString(registryKey.GetValue(StringResources.regEmail));
                    if ((regUserEmail != null) && (regUserEmail != ""))
                    {
                        // The previous current user is copied to the second slot, so the second
                        // slot's earlier contents are lost. The flags are read under the names
                        // "CRM" and "GA", and Convert.ToBoolean turns a missing value into false.
                        // The move happens even when the email equals the current one: with a@x
                        // current, a call with a@x leaves both slots holding a@x.
                        registrySecondKey.SetValue(StringResources.regEmail, Convert.ToString(registryKey.GetValue(StringResources.regEmail)));
                        registrySecondKey.SetValue(StringResources.regCRM, Convert.ToBoolean(registryKey.GetValue("CRM")));
                        registrySecondKey.SetValue(StringResources.regGA, Convert.ToBoolean(registryKey.GetValue("GA")));

                        registryKey.SetValue(StringResources.regEmail, userEmail);
                        // SetValue stores a bool as the text "True" or "False", which
                        // Convert.ToBoolean parses back in the getters.
                        registryKey.SetValue(StringResources.regCRM, CRM);
                        registryKey.SetValue(StringResources.regGA, GA);
                    }
                    else
                    {
                        registryKey.SetValue(StringResources.regEmail, userEmail);
                        registryKey.SetValue(StringResources.regCRM, CRM);
                        registryKey.SetValue(StringResources.regGA, GA);
                    }
                }
            }
            catch (SecurityException ex)
            {
                LogManager.Instance.AddExceptionInLog(ex);
            }
            catch (UnauthorizedAccessException ex)
            {
                LogManager.Instance.AddExceptionInLog(ex);
            }
            catch (IOException ex)
            {
                LogManager.Instance.AddExceptionInLog(ex);
            }
            catch
            {
            }
            finally
            {
                registryKey.Close();
                registrySecondKey.Close();
            }
        }

        public bool CheckUserPreferencesAvailable(string email)
        {
            // Returns true when email is found in either slot and makes that slot's user the
            // current one.
            RegistryKey registryKey = Registry.CurrentUser.CreateSubKey(StringResources.CurrentUser);
            RegistryKey registrySecondKey = Registry.CurrentUser.CreateSubKey(StringResources.SecondUser);
            try
            {
                if ((email != null) && (email != ""))
                {
                    // A match in the current slot returns at once, without any writes.
                    if (Convert.ToString(registryKey.GetValue(StringResources.regEmail)) == email)
                    {
                        return true;
                    }

                    else
                    {
                        // A match in the second slot swaps the two slots so the found user becomes
                        // current. With a@x current and b@x second, a call with b@x leaves b@x
                        // current and a@x second, and returns true.
                        if (Convert.ToString(registrySecondKey.GetValue(StringResources.regEmail)) == email)
                        {
                            // The current slot is saved into locals first, because its values are
                            // overwritten before the second slot receives them.
                            string registryEmail = Convert.ToString(registryKey.GetValue(StringResources.regEmail));
                            bool registryCRM = Convert.ToBoolean(registryKey.GetValue(StringResources.regCRM));
                            bool registryGA = Convert.ToBoolean(registryKey.GetValue(StringResources.regGA));

                            // Copies the second slot's values, read under the literal names
                            // "Email", "CRM" and "GA", into the current slot.
                            registryKey.SetValue(StringResources.regEmail, Convert.ToString(registrySecondKey.GetValue("Email")));
                            registryKey.SetValue(StringResources.regCRM, Convert.ToBoolean(registrySecondKey.GetValue("CRM")));
                            registryKey.SetValue(StringResources.regGA, Convert.ToBoolean(registrySecondKey.GetValue("GA")));

                            registrySecondKey.SetValue(StringResources.regEmail, registryEmail);
                            registrySecondKey.SetValue(StringResources.regCRM, registryCRM);
                            registrySecondKey.SetValue(StringResources.regGA, registryGA);

                            return true;
                        }
                    }
                }
            }
            catch (SecurityException ex)
            {
                LogManager.Instance.AddExceptionInLog(ex);
            }
            catch (UnauthorizedAccessException ex)
            {
                LogManager.Instance.AddExceptionInLog(ex);
            }
            catch (IOException ex)
            {
                LogManager.Instance.AddExceptionInLog(ex);
            }
            catch
            {
            }
            finally
            {
                registryKey.Close();
                registrySecondKey.Close();
            }
            // Reached for an empty or null email, for an email in neither slot, or after any
            // caught exception.
            return false;
        }

        #region FileSync Registry logic starts here

        public bool WriteDownloadInfo(string name, string path)
        {
            RegistryKey registryKey = null;

            try
            {
                // Name and path go into the download-info subkey that GetDwnldName and
                // GetDwnldPath read. A null name or path returns false through
                // ArgumentNullException.
                registryKey = Registry.CurrentUser.CreateSubKey(StringResources.dwnldFileInfoStorage);
                registryKey.SetValue(StringResources.dwnldName, name);
                registryKey.SetValue(StringResources.dwnldPath, path);
                LogManager.Instance.UploadDownloadSuccessEntry(StringResources.dwlndInfoAdded);
                return true;
            }
            catch (ArgumentNullException ex)
            {
                LogManager.Instance.AddExceptionInLog(ex);
                return false;
            }
            catch (SecurityException ex)
            {
                LogManager.Instance.AddExceptionInLog(ex);
                return false;
            }
            catch (UnauthorizedAccessException ex)
            {
                LogManager.Instance.AddExceptionInLog(ex);
                return false;
            }
            catch (IOException ex)
            {
                LogManager.Instance.AddExceptionInLog(ex);
                return false;
            }
            catch (Exception ex)
            {
                LogManager.Instance.AddExceptionInLog(ex);
                return false;
            }
            finally
            {
                registryKey?.Close();
            }
        }

        public bool WriteLastModified(string lastModified)
        {
            RegistryKey registryKey = null;

            try
            {
                registryKey = Registry.CurrentUser.CreateSubKey(StringResources.dwnldFileInfoStorage);
                // Overwrites the text that GetLastModified returns. It logs the same success entry
                // as WriteDownloadInfo.
                registryKey.SetValue(StringResources.lastModified, lastModified);
                LogManager.Instance.UploadDownloadSuccessEntry(StringResources.dwlndInfoAdded);
                return true;
            }
            catch (ArgumentNullException ex)
            {
                LogManager.Instance.AddExceptionInLog(ex);
                return false;
            }
            catch (SecurityException ex)
            {
                LogManager.Instance.AddExceptionInLog(ex);
                return false;
            }
            catch (UnauthorizedAccessException ex)
            {
                LogManager.Instance.AddExceptionInLog(ex);
                return false;
            }
            catch (IOException ex)
            {
                LogManager.Instance.AddExceptionInLog(ex);
                return false;
            }
            catch (Exception ex)
            {
                LogManager.Instance.AddExceptionInLog(ex);
                return false;
            }
            finally
            {
                registryKey?.Close();
            }
        }

        #endregion

        public bool GetCRMCurrentUser()
        {
            RegistryKey registryKey = Registry.CurrentUser.CreateSubKey(StringResources.CurrentUser);
            try
            {
                // Convert.ToBoolean gives false for a missing value. For text other than "True" or
                // "False" (case-insensitive) it throws FormatException, which the bare catch turns
                // into false as well.
                return Convert.ToBoolean(registryKey.GetValue(StringResources.regCRM));
            }
            catch (SecurityException ex)
            {
                LogManager.Instance.AddExceptionInLog(ex);
            }
            catch (UnauthorizedAccessException ex)
            {
                LogManager.Instance.AddExceptionInLog(ex);
            }
            catch (IOException ex)
            {
                LogManager.Instance.AddExceptionInLog(ex);
            }
            catch
            {
            }
            finally
            {
                registryKey.Close();
            }
            // Reached only when the read threw.
            return false;
        }

        public bool GetGACurrentUser()
        {
            RegistryKey registryKey = Registry.CurrentUser.CreateSubKey(StringResources.CurrentUser);
            try
            {
                // Same conversion rules as GetCRMCurrentUser, applied to the GA flag.
                return Convert.ToBoolean(registryKey.GetValue(StringResources.regGA));
            }
            catch (SecurityException ex)
            {
                LogManager.Instance.AddExceptionInLog(ex);
            }
            catch (UnauthorizedAccessException ex)
            {
                LogManager.Instance.AddExceptionInLog(ex);
            }
            catch (IOException ex)
            {
                LogManager.Instance.AddExceptionInLog(ex);
            }
            catch
            {
            }
            finally
            {
                registryKey.Close();
            }
            return false;
        }

        public void SetGACurrentUser(bool enabled)
        {
            RegistryKey registryKey = Registry.CurrentUser.CreateSubKey(StringResources.CurrentUser);
            try
            {
                // Changes only the GA flag of the current slot. Email and CRM stay as
                // AddCurrentUser or CheckUserPreferencesAvailable left them.
                registryKey.SetValue(StringResources.regGA, enabled);
            }
            catch (SecurityException ex)
            {
                LogManager.Instance.AddExceptionInLog(ex);
            }
            catch (UnauthorizedAccessException ex)
            {
                LogManager.Instance.AddExceptionInLog(ex);
            }
            catch (IOException ex)
            {
                LogManager.Instance.AddExceptionInLog(ex);
            }
            catch
            {
            }
            finally
            {
                registryKey.Close();
            }

        }

        /// <summary>
        /// Sets or removes a per-user FEATURE_BROWSER_EMULATION entry, a DWORD value named after
        /// the executable, in the Internet Explorer feature-control key.
        /// </summary>
        public void EnsureBrowserEmulationEnabled(string exename = "Revit.exe", bool uninstall = false)
        {
            try
            {
                const string browserEmulation = @"SOFTWARE\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_BROWSER_EMULATION";
                // The using block closes the key even when a call inside throws. The second
                // argument opens the key writable, which SetValue and DeleteValue need.
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(browserEmulation, true))
                {
                    if (!uninstall)
                    {
                        // An existing value is left as it is, so a different number already set
                        // for the executable is not replaced.
                        if (key.GetValue(exename) == null)
                        {
                            key.SetValue(exename, 11001u, RegistryValueKind.DWord);
                        }
                    }
                    else
                    {
                        // DeleteValue throws ArgumentException when the value is absent. The catch
                        // below logs it, so uninstalling twice only adds a log entry.
                        key.DeleteValue(exename);
                    }
                }
            }
            catch (Exception ex)
            {
                // Every failure here, including a missing value on uninstall, is logged and not
                // rethrown.
                LogManager.Instance.AddExceptionInLog(ex);
            }
        }

        #endregion
    }
}
