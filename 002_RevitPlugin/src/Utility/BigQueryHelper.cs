using System;
using System.Collections.Specialized;
using System.Reflection;
using Microsoft.Win32;

namespace RevitPlugin.Utility
{
    /// <summary>
    /// Posts usage data (who used the add-in, where, with which version) to the add-in's analytics
    /// service, for users who accepted analytics (GA), at StringResources.GAEventcredential. The
    /// registry value "service" (e.g. http://localhost), when present, replaces that address's
    /// scheme, host and port.
    /// </summary>
    internal static class BigQueryHelper
    {
        public static bool PostData()
        {
            try
            {
                RegistryHelper registry = RegistryHelper.Instance;
                if (!registry.GetGACurrentUser())
                {
                    return false;
                }

                string service;
                using (RegistryKey registryKey = Registry.CurrentUser.CreateSubKey(StringResources.credentialStorage))
                {
                    service = Convert.ToString(registryKey.GetValue("service"));
                }
                Uri uri = new Uri(StringResources.GAEventcredential);
                if (service != "")
                {
                    uri = new Uri(new Uri(service), uri.PathAndQuery);
                }
                NameValueCollection values = new NameValueCollection
                {
                    { "userName", registry.GetUserName() },
                    { "domain", registry.GetDomain() },
                    { "deviceId", registry.GetDeviceId() },
                    { "version", Assembly.GetExecutingAssembly().GetName().Version.ToString() },
                    { "time", DateTime.UtcNow.ToString("o") }
                };
                using (ExtendedWebClient wc = new ExtendedWebClient(uri) { Timeout = 30000 })
                {
                    wc.UploadValues(uri, "POST", values);
                }
                return true;
            }
            catch (Exception e)
            {
                LogManager.Instance.AddExceptionInLog(e);
            }
            return false;
        }
    }
}
