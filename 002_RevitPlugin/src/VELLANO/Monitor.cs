using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Runtime.Serialization;

namespace VELLANO
{
    /// <summary>
    /// Class that serialized types of Monitor WMI object.
    /// Based on http://msdn.microsoft.com/en-us/library/windows/desktop/aa394137(v=vs.85).aspx
    /// </summary>
    [DataContract(Name = "Monitor")]
    public class Monitor : IDeviceInfo
    {       
        /// <summary>
        /// Availability and status of the device.
        /// </summary>
        [DataMember(Name = "Availability")]
        public string Availability { get; set; }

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
        /// Free-form string supplied by monitor, which usually contains the manufacturer's model number.
        /// </summary>
        [DataMember(Name = "DeviceID")]
        public string DeviceID { get; set; }

        /// <summary>
        /// Three character manufacturer's name assigned by Microsoft's registry.
        /// Use ManufacturerName property from PnP Entity
        /// </summary>
        [DataMember(Name = "MonitorManufacturer")]
        public string MonitorManufacturer { get; set; }

        /// <summary>
        /// Monitor type. This read-only property contains the manufacturer's model number string for the monitor.
        /// </summary>
        [DataMember(Name = "MonitorType")]
        public string MonitorType { get; set; }

        /// <summary>
        /// Label by which the object is known.
        /// </summary>
        [DataMember(Name = "Name")]
        public string Name { get; set; }

        /// <summary>
        /// Number of pixels per logical inch along the screen width.
        /// </summary>
        [DataMember(Name = "PixelsPerXLogicalInch")]
        public string PixelsPerXLogicalInch { get; set; }

        /// <summary>
        ///  Number of pixels per logical inch along the screen height.
        /// </summary>
        [DataMember(Name = "PixelsPerYLogicalInch")]
        public string PixelsPerYLogicalInch { get; set; }

        /// <summary>
        /// Windows Plug and Play device identifier of the logical device.
        /// Use DeviceID property from PnP Entity
        /// </summary>
        [DataMember(Name = "PNPDeviceID")]
        public string PNPDeviceID { get; set; }

        /// <summary>
        /// List all monitors installed in the system
        /// </summary>
        /// <returns>Array of Monitor stuctures</returns>
        public static Monitor[] FindAll()
        {
            return WSearcher("Win32_DesktopMonitor", (wbemObject) =>
            {
                Monitor device = new Monitor();
                try
                {
                    device.Availability = wbemObject["Availability"] != null ? wbemObject["Availability"].ToString() : "";
                    device.Caption = wbemObject["Caption"] != null ? wbemObject["Caption"].ToString() : "";
                    device.Description = wbemObject["Description"] != null ? wbemObject["Description"].ToString() : "";
                    device.DeviceID = wbemObject["DeviceID"] != null ? wbemObject["DeviceID"].ToString() : "";
                    device.MonitorManufacturer = wbemObject["MonitorManufacturer"] != null ? wbemObject["MonitorManufacturer"].ToString() : "";
                    device.MonitorType = wbemObject["MonitorType"] != null ? wbemObject["MonitorType"].ToString() : "";
                    device.Name = wbemObject["Name"] != null ? wbemObject["Name"].ToString() : "";
                    device.PixelsPerXLogicalInch = wbemObject["PixelsPerXLogicalInch"] != null ? wbemObject["PixelsPerXLogicalInch"].ToString() : "";
                    device.PixelsPerYLogicalInch = wbemObject["PixelsPerYLogicalInch"] != null ? wbemObject["PixelsPerYLogicalInch"].ToString() : "";
                    device.PNPDeviceID = wbemObject["PNPDeviceID"] != null ? wbemObject["PNPDeviceID"].ToString() : "";
                }
                catch (Exception) { }
                return device;
            });
        }
    }
}
