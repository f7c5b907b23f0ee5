// Stand-in for Alnotor.Infrastructure, the maker's shared library, which can't be had here.
// CheckUpdate reads the latest version of a product from the vendor's site (the SiteUrl setting),
// the text file downloads/<product>.txt, as stubs/site serves it.
using System;
using System.Configuration;
using System.Net;

namespace Alnotor.Infrastructure
{
    public static class CheckUpdate
    {
        /// <summary>The newer version's text when the site offers one, else null.</summary>
        public static string IsUpdateAvailable(string product, Version currentVersion)
        {
            try
            {
                using (WebClient client = new WebClient())
                {
                    string latest = client.DownloadString(
                        ConfigurationManager.AppSettings["SiteUrl"] + "downloads/" + product + ".txt").Trim();
                    return new Version(latest) > currentVersion ? latest : null;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
