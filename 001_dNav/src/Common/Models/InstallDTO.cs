/*
 * Gathers the installation exchange data. The key, confirmation code and configuration fields are
 * exchanged with the server. The constructor fills the app and device fields from
 * Xamarin.Essentials AppInfo and DeviceInfo as soon as an instance is created. ToString flattens
 * all of it into one diagnostic line.
 */
using System;
using Xamarin.Essentials;

namespace dNav.Common.Models
{
    public class InstallDTO
    {
        // Send return the following...
        public string InstallationKey { get; set; }
        public string ConfirmationCode { get; set; }
        public int WebServicesConfiguration1up { get; set; }
        public string ConfigDisplayName { get; set; }

        // We send the device and app info to Azure
        public string AI_Build { get; set; }
        public string AI_Version { get; set; }
        public string AI_AppName { get; set; }
        public string DI_Model { get; set; }
        public string DI_Manufacturer { get; set; }
        public string DI_Name { get; set; }
        public string DI_VersionString { get; set; }
        public string DI_Platform { get; set; }
        public string DI_Idiom { get; set; }
        public string DI_DeviceType { get; set; }
        public bool IsDebugBuild { get; set; }

        /// <summary>
        /// Generate an internally suitable diagnostic output string...
        /// </summary>
        public override string ToString()
        {
            // The final part reports DEBUG or RELEASE from IsDebugBuild alone.
            return $"InstKey={InstallationKey}, ConfCode={ConfirmationCode}, Cfg={WebServicesConfiguration1up}/{ConfigDisplayName}, " +
                $"DeviceInfo=[Mdl={DI_Model},Mfr={DI_Manufacturer},Name={DI_Name},Plat={DI_Platform},Ver={DI_VersionString},Idiom={DI_Idiom},Type={DI_DeviceType}], " +
                $"[AppInfo=[Nm={AI_AppName}, V={AI_Version} B={AI_Build}], " + (IsDebugBuild ? "DEBUG build:" : "RELEASE build");
        }
        /// <summary>
        /// Construction calls the Xamarin.Essentials app and device APIs, so creating an instance
        /// depends on them being usable on the running platform; Platform, Idiom and DeviceType are
        /// stored as their string forms.
        /// </summary>
        public InstallDTO()
        {
            // IsDebugBuild starts false here; any debug marking must be set by the caller after
            // construction.
            this.IsDebugBuild = false;

            this.AI_AppName = AppInfo.Name;
            this.AI_Version = AppInfo.VersionString;
            this.AI_Build = AppInfo.BuildString;
            this.DI_Model = DeviceInfo.Model;
            this.DI_Manufacturer = DeviceInfo.Manufacturer;
            this.DI_Name = DeviceInfo.Name;
            this.DI_VersionString = DeviceInfo.VersionString;
            this.DI_Platform = DeviceInfo.Platform.ToString();
            this.DI_Idiom = DeviceInfo.Idiom.ToString();
            this.DI_DeviceType = DeviceInfo.DeviceType.ToString();
        }
    }
}
