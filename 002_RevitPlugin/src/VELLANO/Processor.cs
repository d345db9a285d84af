using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Management;

namespace VELLANO
{
    /// <summary>
    /// Class that serialized types of Processor WMI object.
    /// Based on http://msdn.microsoft.com/en-us/library/windows/desktop/aa394373(v=vs.85).aspx
    /// </summary>
    [DataContract (Name="Processor")]    
    public class Processor : IDeviceInfo
    {
        /// <summary>
        /// Label by which the object is known.
        /// </summary>
        [DataMember(Name = "Name")]
        public string Name { get; set; }

        /// <summary>
        /// Assigned part number of the processor as assigned by the processor manufacturer.
        /// </summary>
        [DataMember(Name = "PartNumber")]
        public string PartNumber { get; set; }

        /// <summary>
        /// Processor information that describes the processor features.
        /// </summary>
        [DataMember(Name = "ProcessorId")]
        public string ProcessorId { get; set; }

        /// <summary>
        /// Assigned serial number of the processor.
        /// </summary>
        [DataMember(Name = "SerialNumber")]
        public string SerialNumber { get; set; }

        /// <summary>
        /// Globally unique identifier for the processor.
        /// </summary>
        [DataMember(Name = "UniqueId")]
        public string UniqueId { get; set; }

        /// <summary>
        /// Short description of the object—a one-line string.
        /// </summary>
        [DataMember(Name = "Caption")]
        public string Caption { get; set; }

        /// <summary>
        /// Textual description of the object.
        /// </summary>
        [DataMember(Name = "Description")]
        public string Description { get; set; }

        /// <summary>
        /// Number of cores for the current instance of the processor.
        /// </summary>
        [DataMember(Name = "NumberOfCores")]
        public string NumberOfCores { get; set; }

        /// <summary>
        /// List all Processors installed in the system
        /// </summary>
        /// <returns>Array of Processor stuctures</returns>
        public static Processor[] FindAll()
        {
            return WSearcher("Win32_Processor", (wbemObject) =>
            {                
                Processor processor = new Processor();
                try
                {
                    processor.Name = wbemObject["Name"] != null ? wbemObject["Name"].ToString() : "";
                    processor.PartNumber = wbemObject["PartNumber"] != null ? wbemObject["PartNumber"].ToString() : "";
                    processor.ProcessorId = wbemObject["ProcessorId"] != null ? wbemObject["ProcessorId"].ToString() : "";
                    processor.SerialNumber = wbemObject["SerialNumber"] != null ? wbemObject["SerialNumber"].ToString() : "";
                    processor.UniqueId = wbemObject["UniqueId"] != null ? wbemObject["UniqueId"].ToString() : "";
                    processor.Caption = wbemObject["Caption"] != null ? wbemObject["Caption"].ToString() : "";
                    processor.Description = wbemObject["Description"] != null ? wbemObject["Description"].ToString() : "";
                    processor.NumberOfCores = wbemObject["NumberOfCores"] != null ? wbemObject["NumberOfCores"].ToString() : "";
                }
                catch (Exception) { }
                return processor;
            });
        }
    }
}
