using System;
using System.Collections.Generic;
using System.Management;

namespace VELLANO
{
    /// <summary>
    /// Base of the device classes: lists the WMI objects of one class.
    /// </summary>
    public abstract class IDeviceInfo
    {
        /// <summary>
        /// Queries all objects of a WMI class and maps each one
        /// </summary>
        /// <param name="className">WMI class name, e.g. Win32_Processor</param>
        /// <param name="map">Converts a WMI object into the device structure</param>
        /// <returns>Array of device structures</returns>
        protected static T[] WSearcher<T>(string className, Func<ManagementObject, T> map)
        {
            List<T> devices = new List<T>();
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM " + className))
            {
                foreach (ManagementObject wbemObject in searcher.Get())
                {
                    devices.Add(map(wbemObject));
                }
            }
            return devices.ToArray();
        }
    }
}
