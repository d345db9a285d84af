using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Runtime.Serialization;

namespace VELLANO
{
    /// <summary>
    /// Class that serialized types of Pointing Device WMI object.
    /// Based on http://msdn.microsoft.com/en-us/library/windows/desktop/aa394098(v=vs.85).aspx
    /// </summary>
    [DataContract(Name = "PointingDevice")]
    public class PointingDevice : IDeviceInfo
    {
        /// <summary>
        /// Unique identifier for the pointing device.
        /// </summary>
        [DataMember(Name = "DeviceID")]
        public string DeviceID { get; set; }

        /// <summary>
        /// Short description of the object.
        /// </summary>
        [DataMember(Name = "Caption")]
        public string Caption { get; set; }

        /// <summary>
        /// Short description of the object.
        /// </summary>
        [DataMember(Name = "Description")]
        public string Description { get; set; }

        /// <summary>
        /// Type of pointing device hardware.
        /// </summary>
        [DataMember(Name = "HardwareType")]
        public string HardwareType { get; set; }

        /// <summary>
        /// INF file section that contains installation information for the pointing device driver.
        /// </summary>
        [DataMember(Name = "InfSection")]
        public string InfSection { get; set; }

        /// <summary>
        /// Name of the pointing device manufacturer. For MS products, the string "Microsoft" is used.
        /// Use Manufacturer property from PnP Entity or Device Manager
        /// </summary>
        [DataMember(Name = "Manufacturer")]
        public string Manufacturer { get; set; }

        /// <summary>
        /// Label by which the object is known.
        /// When subclassed, the property can be overridden to be a key property.
        /// Use Name property form PnP Entity or Device Manager
        /// </summary>
        [DataMember(Name = "Name")]
        public string Name { get; set; }

        /// <summary>
        /// Windows Plug and Play device identifier of the logical device. 
        /// Use DeviceID property from PnP Entity
        /// </summary>
        [DataMember(Name = "PNPDeviceID")]
        public string PNPDeviceID { get; set; }

        /// <summary>
        /// List all Pointing Devices installed in the system
        /// </summary>
        /// <returns>Array of PointingDevice stuctures</returns>
        public static PointingDevice[] FindAll()
        {
            return WSearcher("Win32_PointingDevice", (wbemObject) =>
            {
                PointingDevice pointingDevice = new PointingDevice();
                try
                {
                    pointingDevice.DeviceID = wbemObject["DeviceID"] != null ? wbemObject["DeviceID"].ToString() : "";
                    pointingDevice.Caption = wbemObject["Caption"] != null ? wbemObject["Caption"].ToString() : "";
                    pointingDevice.Description = wbemObject["Description"] != null ? wbemObject["Description"].ToString() : "";
                    pointingDevice.HardwareType = wbemObject["HardwareType"] != null ? wbemObject["HardwareType"].ToString() : "";
                    pointingDevice.InfSection = wbemObject["InfSection"] != null ? wbemObject["InfSection"].ToString() : "";
                    pointingDevice.Manufacturer = wbemObject["Manufacturer"] != null ? wbemObject["Manufacturer"].ToString() : "";
                    pointingDevice.Name = wbemObject["Name"] != null ? wbemObject["Name"].ToString() : "";
                    pointingDevice.PNPDeviceID = wbemObject["PNPDeviceID"] != null ? wbemObject["PNPDeviceID"].ToString() : "";
                }
                catch (Exception) { }
                return pointingDevice;
            });
        }
    }
}
