using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Runtime.Serialization;

namespace VELLANO
{
    /// <summary>
    /// Class that serialized types of Network Adapter WMI object.
    /// Based on http://msdn.microsoft.com/en-us/library/windows/desktop/aa394216(v=vs.85).aspx
    /// </summary>
    [DataContract(Name = "NetworkAdapter")]
    public class NetworkAdapter : IDeviceInfo
    {
        /// <summary>
        /// Label by which the object is known.
        /// </summary>
        [DataMember(Name = "Name")]
        public string Name { get; set; }

        /// <summary>
        /// Short description.
        /// </summary>
        [DataMember(Name = "Caption")]
        public string Caption { get; set; }

        /// <summary>
        /// Latest media access control (MAC) address of the network adapter.
        /// </summary>
        [DataMember(Name = "MACAddress")]
        public string MACAddress { get; set; }

        /// <summary>
        /// Product name assigned by the manufacturer. 
        /// </summary>
        [DataMember(Name = "ProductName")]
        public string ProductName { get; set; }

        /// <summary>
        /// Textual description of the object.
        /// </summary>
        [DataMember(Name = "Description")]
        public string Description { get; set; }

        /// <summary>
        /// Windows Plug and Play device identifier of the logical device. 
        /// Use DeviceID property from PnP Entity
        /// </summary>
        [DataMember(Name = "PNPDeviceID")]
        public string PNPDeviceID { get; set; }

        /// <summary>
        /// Name of the network adapter's manufacturer.
        /// </summary>
        [DataMember(Name = "Manufacturer")]
        public string Manufacturer { get; set; }

        /// <summary>
        /// Name of the network connection as it appears in the Network Connections program.
        /// </summary>
        [DataMember(Name = "NetConnectionID")]
        public string NetConnectionID { get; set; }

        /// <summary>
        /// State of the network adapter connection to the network.
        /// </summary>
        [DataMember(Name = "NetConnectionStatus")]
        public string NetConnectionStatus { get; set; }

        /// <summary>
        /// List all Network Adapters installed in the system
        /// </summary>
        /// <returns>Array of NetworkAdapter stuctures</returns>
        public static NetworkAdapter[] FindAll()
        {
            return WSearcher("Win32_NetworkAdapter", (wbemObject) =>
            {
                NetworkAdapter networkAdapter = new NetworkAdapter();
                try
                {
                    networkAdapter.Name = wbemObject["Name"] != null ? wbemObject["Name"].ToString() : "";
                    networkAdapter.Caption = wbemObject["Caption"] != null ? wbemObject["Caption"].ToString() : "";
                    networkAdapter.MACAddress = wbemObject["MACAddress"] != null ? wbemObject["MACAddress"].ToString() : "";
                    networkAdapter.ProductName = wbemObject["ProductName"] != null ? wbemObject["ProductName"].ToString() : "";
                    networkAdapter.Description = wbemObject["Description"] != null ? wbemObject["Description"].ToString() : "";
                    networkAdapter.PNPDeviceID = wbemObject["PNPDeviceID"] != null ? wbemObject["PNPDeviceID"].ToString() : "";
                    networkAdapter.Manufacturer = wbemObject["Manufacturer"] != null ? wbemObject["Manufacturer"].ToString() : "";
                    networkAdapter.NetConnectionID = wbemObject["NetConnectionID"] != null ? wbemObject["NetConnectionID"].ToString() : "";
                    networkAdapter.NetConnectionStatus = wbemObject["NetConnectionStatus"] != null ? wbemObject["NetConnectionStatus"].ToString() : "";
                }
                catch (Exception) { }
                return networkAdapter;
            });
        }


        /// <summary>
        /// Converts WMI object into a NetworkAdapter structure
        /// </summary>
        /// <param name="wbemObject">WMI reference to a certain Network Adapter</param>
        /// <returns>Reference to a built NetworkAdapter structure</returns>
        private static NetworkAdapter MapWin32NetworkAdapter(ManagementObject wbemObject)
        {
            NetworkAdapter networkAdapter = new NetworkAdapter();
            try
            {
                networkAdapter.Name = wbemObject["Name"] != null ? wbemObject["Name"].ToString() : "";
                networkAdapter.Caption = wbemObject["Caption"] != null ? wbemObject["Caption"].ToString() : "";
                networkAdapter.MACAddress = wbemObject["MACAddress"] != null ? wbemObject["MACAddress"].ToString() : "";
                networkAdapter.ProductName = wbemObject["ProductName"] != null ? wbemObject["ProductName"].ToString() : "";
                networkAdapter.Description = wbemObject["Description"] != null ? wbemObject["Description"].ToString() : "";
                networkAdapter.PNPDeviceID = wbemObject["PNPDeviceID"] != null ? wbemObject["PNPDeviceID"].ToString() : "";
                networkAdapter.Manufacturer = wbemObject["Manufacturer"] != null ? wbemObject["Manufacturer"].ToString() : "";
                networkAdapter.NetConnectionID = wbemObject["NetConnectionID"] != null ? wbemObject["NetConnectionID"].ToString() : "";
                networkAdapter.NetConnectionStatus = wbemObject["NetConnectionStatus"] != null ? wbemObject["NetConnectionStatus"].ToString() : "";
            }
            catch (Exception) { }
            return networkAdapter;
        }
    }
}
