/*
 * Takes a snapshot of the app's name, version and build and the device's model, maker, name, OS
 * version, platform, idiom and type. The constructor reads all of these from Xamarin.Essentials.
 * ToString joins them into a single line.
 */
using System;

namespace dNav.Common.Models
{
    public class AppAndDeviceInfoDTO
    {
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

        /// <summary>
        /// The constructor sets this to false, so a caller must set it afterwards to mark a debug
        /// build.
        /// </summary>
        public bool IsDebugBuild { get; set; }

        public override string ToString()
        {
            // A null field joins in as empty text instead of throwing. For example, a missing
            // manufacturer gives "Mfr=," in the output.
            return ( IsDebugBuild ? "DEBUG build:" : "RELEASE build" ) + ", DeviceInfo=[Mdl=" + DI_Model + ",Mfr=" + DI_Manufacturer + ",Name=" + DI_Name + ",Plat=" + DI_Platform + ",Ver=" + DI_VersionString + ",Idiom=" + DI_Idiom + ",Type=" + DI_DeviceType +
                   "], [AppInfo=[Nm=" + AI_AppName + ", V=" + AI_Version + " B=" + AI_Build + "]";
        }

        public AppAndDeviceInfoDTO()
        {
            IsDebugBuild = false;
            AI_AppName = Xamarin.Essentials.AppInfo.Name;
            AI_Version = Xamarin.Essentials.AppInfo.VersionString;
            AI_Build = Xamarin.Essentials.AppInfo.BuildString;
            DI_Model = Xamarin.Essentials.DeviceInfo.Model;
            DI_Manufacturer = Xamarin.Essentials.DeviceInfo.Manufacturer;
            DI_Name = Xamarin.Essentials.DeviceInfo.Name;
            DI_VersionString = Xamarin.Essentials.DeviceInfo.VersionString;
            // Platform, Idiom and DeviceType are turned into text, so every device field in the
            // DTO is a string.
            DI_Platform = Xamarin.Essentials.DeviceInfo.Platform.ToString();
            DI_Idiom = Xamarin.Essentials.DeviceInfo.Idiom.ToString();
            DI_DeviceType = Xamarin.Essentials.DeviceInfo.DeviceType.ToString();
        }
    } // end of class AppAndDeviceInfoDTO

} // end of namespace dNav.Common.Models
