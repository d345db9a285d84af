using System;
using System.Collections.Generic;
using System.Management;
using System.Runtime.Serialization;

namespace VELLANO
{
    /// <summary>
    /// Class that serialized types of Sound Device WMI object.
    /// Based on http://msdn.microsoft.com/en-us/library/windows/desktop/aa394418(v=vs.85).aspx
    /// </summary>
    [DataContract(Name = "SoundDevice")]
    public class SoundDevice : IDeviceInfo
    {
        /// <summary>
        /// Label by which the object is known.
        /// </summary>
        [DataMember(Name = "Name")]
        public string Name { get; set; }

        /// <summary>
        /// Name of the sound device manufacturer. For MS products, the string "Microsoft" is used. 
        /// </summary>
        [DataMember(Name = "Manufacturer")]
        public string Manufacturer { get; set; }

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
        /// Textual description of the sound device.
        /// </summary>
        [DataMember(Name = "ProductName")]
        public string ProductName { get; set; }

        /// <summary>
        /// List all Sound Devices installed in the system
        /// </summary>
        /// <returns>Array of SoundDevice stuctures</returns>
        public static SoundDevice[] FindAll()
        {
            return WSearcher("Win32_SoundDevice", (wbemObject) =>
            {
                SoundDevice soundDevice = new SoundDevice();
                try
                {
                    soundDevice.Name = wbemObject["Name"] != null ? wbemObject["Name"].ToString() : "";
                    soundDevice.Manufacturer = wbemObject["Manufacturer"] != null ? wbemObject["Manufacturer"].ToString() : "";
                    soundDevice.Caption = wbemObject["Caption"] != null ? wbemObject["Caption"].ToString() : "";
                    soundDevice.Description = wbemObject["Description"] != null ? wbemObject["Description"].ToString() : "";
                    soundDevice.ProductName = wbemObject["ProductName"] != null ? wbemObject["ProductName"].ToString() : "";
                }
                catch (Exception) { }
                return soundDevice;
            });
        }
    }
}
