using System;
using System.Collections.Generic;
using System.Management;
using System.Runtime.Serialization;

namespace VELLANO
{
    /// <summary>
    /// Class that serialized types of OnBoard Device WMI object.
    /// Based on http://msdn.microsoft.com/en-us/library/windows/desktop/aa394203(v=vs.85).aspx
    /// </summary>
    [DataContract(Name = "OnBoardDevice")]
    public class OnBoardDevice : IDeviceInfo
    {
        /// <summary>
        /// Textual description of the object.
        /// Value can either be "Video accelerator," "SCSI bus controller," "Modem," "Network adapter," or "Other."
        /// </summary>
        [DataMember(Name = "Description")]
        public string Description { get; set; }

        /// <summary>
        /// List all onboard devices installed in the system
        /// </summary>
        /// <returns>Array of OnBoardDevice stuctures</returns>
        public static OnBoardDevice[] FindAll()
        {
            return WSearcher("Win32_OnBoardDevice", (wbemObject) =>
            {
                OnBoardDevice onBoardDevice = new OnBoardDevice();
                try
                {
                    onBoardDevice.Description = wbemObject["Description"] != null ? wbemObject["Description"].ToString() : "";
                }
                catch (Exception) { }
                return onBoardDevice;
            });
        }
    }
}
