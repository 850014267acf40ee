/*
 * Reads a per-component URL override from the local machine registry, returning an empty string
 * when the key or value is missing, which the upload form treats as "use the default URL".
 */
using Microsoft.Win32;

namespace WebServices
{
    public class UrlHelper
    {
        public static string GetUrlOverride(string componentName)
        {
            using (var registryKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\NordaVo\UrlOverrides"))
            {
                if (registryKey == null) return "";
                var urlOverride = registryKey.GetValue(componentName);
                if (urlOverride == null)
                    urlOverride = "";
                return urlOverride.ToString();
            }
        }
    }
}
