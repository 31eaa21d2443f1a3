/*
 * Parses the product version from the embedded `VersionInfo` resource text and caches it for later
 * reads.
 */
using UiPath.WebAppDotNetHook.Resources;
using System;
using System.Text.RegularExpressions;

namespace UiPath.WebAppDotNetHook
{
    class Product
    {
        private static string _version = null;
        public static string Version
        {
            get
            {
                // A null parse result is not cached, so a failed parse is retried on every read.
                if (_version == null)
                {
                    // Get and cache version string
                    _version = GetProductVersionString();
                }

                return _version;
            }
        }

        private static string GetProductVersionString()
        {

            var verSrc = Resources.VersionInfo.Version;
            //Sample Value: 1.0, 0, 0, 10419, 0
            //Sample Fallback format:
            //#define VAL_PRODUCT_VERSION_MAJOR 1
            //#define VAL_PRODUCT_VERSION_MINOR 0
            //#define VAL_PRODUCT_VERSION_PATCH 0
            //#define VAL_PRODUCT_VERSION_BUILD 10419
            //#define VAL_PRODUCT_VERSION "1.0, 0, 0, 10419, 0"
            var re2 = @"#define VAL_PRODUCT_VERSION ""(.*)""";
            var prefix_re = new Regex(re2, RegexOptions.Compiled);
            var product_version_matches = prefix_re.Matches(verSrc);

            // The resource must contain exactly one matching define. Otherwise the version is
            // null.
            if (product_version_matches.Count != 1 || product_version_matches[0].Groups.Count != 2)
            {//expecting "#define VAL_PRODUCT_VERSION "1.0, 0, 0, 10419, 0" and group1="1.0, 0, 0, 10419, 0"

                return null;
            }

            // The sample "1.0, 0, 0, 10419, 0" becomes "1.0_0_0_10419_0"; the dot is kept.
            return product_version_matches[0].Groups[1].Value.Replace(", ", "_");
        }


    }
}
