/*
 * Reads the installed package's version name and version code from Android's PackageManager and
 * turns them into display strings: a caller-formatted version string, and an identifier built from
 * major and minor version, a zero-padded build number and caller-supplied parts. Version, Build
 * and the format method each repeat the same API-level-dependent GetPackageInfo lookup, and GetUDI
 * combines the results of Version and Build. It also reports device details and passes a
 * notification fallback text into a static on the messaging service.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

using dNav.Interfaces;
using dNav.Droid.FCMClient;

namespace dNav.Droid
{
    public class AppVersionHelper : IAppVersion
    {
        public string Version       //getAppVersion
        {
            get
            {
                string strVersionName = "";
                Android.Content.Context ctx = Android.App.Application.Context;
                PackageInfo pInfo;

                // From Android 13 (Tiramisu) on, the PackageInfoFlags overload is used. Older
                // releases only have the int-flags overload.
                if (Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.Tiramisu)
                {
                    var flags = PackageManager.PackageInfoFlags.Of(0);
                    pInfo = Android.App.Application.Context.PackageManager.GetPackageInfo(ctx.PackageName, flags);
                }
                else
                {
                    pInfo = Android.App.Application.Context.PackageManager.GetPackageInfo(ctx.PackageName, 0);
                }

                // If no package info comes back, the result is the empty string.
                if (pInfo != null)
                {
                    strVersionName = pInfo.VersionName;
                }

                return strVersionName;
            }
        }

        public int Build
        {
            get
            {
                Android.Content.Context ctx = Android.App.Application.Context;
                PackageInfo pInfo;

                if (Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.Tiramisu)
                {
                    var flags = PackageManager.PackageInfoFlags.Of(0);
                    pInfo = Android.App.Application.Context.PackageManager.GetPackageInfo(ctx.PackageName, flags);
                }
                else
                {
                    pInfo = Android.App.Application.Context.PackageManager.GetPackageInfo(ctx.PackageName, 0);
                }

                // Returns 0 when no package info is available, so callers get a number in every
                // case.
                if (pInfo == null)
                {
                    return 0;
                }

                // LongVersionCode exists from Android 9 (P). It is cast to int here, and earlier
                // releases fall back to the deprecated int VersionCode.
                if (Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.P)
                {
                    return (int)pInfo.LongVersionCode;
                }
                else
                {
#pragma warning disable CS0618 // Suppress WC.PackageManager.PackageInfoFlags.VersionCode depreciated warnings
                    return pInfo.VersionCode;
#pragma warning restore CS0618 // Suppress WC.PackageManager.PackageInfoFlags.VersionCode depreciated warnings
                }
            }
         }

        /// <summary>
        /// Placeholder {0} receives the version name and {1} the version code. For example, "{0}
        /// ({1})" with "2.5" and 41 gives "2.5 (41)". Without package info the result uses "" and
        /// 0.
        /// </summary>
        public string GetVersionAndBuildStringUsingFormat(string formatString)
        {
            string strVersionName = "";
            int VersionCode = 0;
            Android.Content.Context ctx = Android.App.Application.Context;
            PackageInfo pInfo;

            if (Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.Tiramisu)
            {
                var flags = PackageManager.PackageInfoFlags.Of(0);
                pInfo = Android.App.Application.Context.PackageManager.GetPackageInfo(ctx.PackageName, flags);
            }
            else
            {
                pInfo = Android.App.Application.Context.PackageManager.GetPackageInfo(ctx.PackageName, 0);
            }

            if (pInfo != null)
            {
                strVersionName = pInfo.VersionName;
                if (Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.P)
                {
                    VersionCode = (int)pInfo.LongVersionCode;
                }
                else
                {
#pragma warning disable CS0618 // Suppress WC.PackageManager.PackageInfoFlags.VersionCode depreciated warnings
                    VersionCode = pInfo.VersionCode;
#pragma warning restore CS0618 // Suppress WC.PackageManager.PackageInfoFlags.VersionCode depreciated warnings
                }
            }

            string retString = String.Format(formatString, strVersionName, VersionCode);
            return retString;
        }


        public string GetUDI(string formatUDI, string WsEndpointPart, string StyleLayoutPart)
        {
            // Major and minor versions come from the first two dot-separated parts of Version. Any
            // third part is ignored.
            string[] parts = Version.Split(".");
            string majVer = "1";
            string minVer = "00";
            if (parts.Length > 0)
            {
                majVer = parts[0];
            }

            if (parts.Length > 1)
            {
                // The minor part is padded with "00" and cut to its last two characters. For
                // example, "5" becomes "005" and then "05", and "12" becomes "0012" and then "12".
                minVer = "00" + parts[1];
                if (minVer.Length > 2)
                {
                    string s = minVer;
                    int len = s.Length;
                    minVer = s.Substring(len - 2, len - (len - 2));
                }
            }

            int i = this.Build;

            // The build number is zero-padded to at least three digits, so 7 becomes "007" while
            // 1234 stays "1234".
            string bld = i.ToString("000");
            // Placeholders {0} to {6} in formatUDI receive, in order, "218", the major version,
            // the two-digit minor version, the padded build, "d", WsEndpointPart and
            // StyleLayoutPart.
            string UDI_ = String.Format(formatUDI, "218", majVer, minVer, bld, "d", WsEndpointPart, StyleLayoutPart);
            return UDI_;
        }

        public string HostPhoneEnvironment
        {
            get
            {
                // A null manufacturer or model is shown as "<null>". Release is inserted as it is,
                // and SdkInt appears in the enum's string form.
                var manufacturer = Android.OS.Build.Manufacturer ?? "<null>";
                var model = Android.OS.Build.Model ?? "<null>";
                var version = Android.OS.Build.VERSION.SdkInt;
                var versionRelease = Android.OS.Build.VERSION.Release;
                string toReturn = $"manufacturer={manufacturer}, model={model}, version={version.ToString()}, versionRelease={versionRelease}";
                return toReturn;
            }
        }

        /// <summary>
        /// This property is write-only. The value lands in a static on the messaging service, which
        /// uses it as notification text when a push carries no body.
        /// </summary>
        public string NotificationString
        {
            set
            {
                MyFirebaseMessagingService.NotificationString = value;
            }
        }
    }
}
