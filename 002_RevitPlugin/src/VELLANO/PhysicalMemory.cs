using System;
using System.Collections.Generic;
using System.Management;
using System.Runtime.Serialization;

namespace VELLANO
{
    /// <summary>
    /// Class that serialized types of Physical Memory WMI object.
    /// Based on http://msdn.microsoft.com/en-us/library/windows/desktop/aa394347(v=vs.85).aspx
    /// </summary>
    [DataContract(Name = "PhysicalMemory")]
    public class PhysicalMemory : IDeviceInfo
    {
        /// <summary>
        /// Size, in bytes, of the physical memory array.
        /// </summary>
        [DataMember(Name = "Capacity")]
        public string Capacity { get; set; }

        /// <summary>
        /// Serial number of the physical memory.
        /// </summary>
        [DataMember(Name = "SerialNumber")]
        public string SerialNumber { get; set; }

        /// <summary>
        /// Name of the physical memory manufacturer.
        /// </summary>
        [DataMember(Name = "Manufacturer")]
        public string Manufacturer { get; set; }

        /// <summary>
        /// Manufacturer's part number with the physical memory.
        /// </summary>
        [DataMember(Name = "PartNumber")]
        public string PartNumber { get; set; }

        /// <summary>
        /// List all installed physical memory devices installed in the system
        /// </summary>
        /// <returns>Array of Physical Memory stuctures</returns>
        public static PhysicalMemory[] FindAll()
        {
            return WSearcher("Win32_PhysicalMemory", (wbemObject) =>
            {
                PhysicalMemory ram = new PhysicalMemory();
                try
                {
                    ram.Capacity = wbemObject["Capacity"] != null ? wbemObject["Capacity"].ToString() : "";
                    ram.SerialNumber = wbemObject["SerialNumber"] != null ? wbemObject["SerialNumber"].ToString() : "";
                    ram.Manufacturer = wbemObject["Manufacturer"] != null ? wbemObject["Manufacturer"].ToString() : "";
                    ram.PartNumber = wbemObject["PartNumber"] != null ? wbemObject["PartNumber"].ToString() : "";
                }
                catch (Exception) { }
                return ram;
            });
        }
    }
}
