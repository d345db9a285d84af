using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace RevitPlugin.Revit.Helpers
{
    /// <summary>
    /// Wrapper over the Win32 private profile (.ini) functions.
    /// </summary>
    class IniFileHelper
    {
        string Path;

        [DllImport("kernel32", CharSet = CharSet.Unicode)]
        static extern long WritePrivateProfileString(string Section, string Key, string Value, string FilePath);

        [DllImport("kernel32", CharSet = CharSet.Unicode)]
        static extern int GetPrivateProfileString(string Section, string Key, string Default,
                                                    StringBuilder RetVal, int Size, string FilePath);

        /// <summary>
        /// Constructs an IniFile object using an existing file or creating a new one if path does not exist
        /// </summary>
        /// <param name="IniPath">Existing path to a file or desired path to a new file</param>
        public IniFileHelper(string IniPath)
        {
            // Stores the full path because a relative path passed to these APIs is looked up in
            // the Windows folder.
            Path = new FileInfo(IniPath).FullName;
        }

        /// <summary>
        /// Read a specific string value [a.k.a key] from a .INI file.
        /// </summary>
        /// <param name="Key">The Key to the string being read</param>
        /// <param name="Section">The Section in the .INI file in which the Key is located</param>
        /// <returns>Value of the Key in specified Section of the .INI file</returns>
        public string Read(string Key, string Section)
        {
            try
            {
                // Values longer than 254 characters are cut off to fit the 255-character buffer.
                var RetVal = new StringBuilder(255);
                GetPrivateProfileString(Section, Key, "", RetVal, 255, Path);
                return RetVal.ToString();
            }
            catch { return ""; }
        }

        /// <summary>
        /// Write a string value to its specific location in the .INI file. If the location [Section or Key]
        /// already exists, the value is overwitten. If not, it creates one.
        /// </summary>
        /// <param name="Key">The Key to the string being written</param>
        /// <param name="Value">The Value of the Key string being written</param>
        /// <param name="Section">The Section in the .INI file in which the Key is located</param>
        public void Write(string Key, string Value, string Section)
        {
            WritePrivateProfileString(Section, Key, Value, Path);
        }

        /// <summary>
        /// This method is used to delete an entire Key in the .INI file
        /// </summary>
        /// <param name="Key">The Key to be deleted</param>
        /// <param name="Section">Section in the .INI file in which the Key is located</param>
        public void DeleteKey(string Key, string Section)
        {
            // A null value tells WritePrivateProfileString to delete the key.
            Write(Key, null, Section);
        }

        /// <summary>
        /// This method is used to delete an entire Section [and its Keys] in the .INI file
        /// </summary>
        /// <param name="Section">The Section that will be deleted</param>
        public void DeleteSection(string Section)
        {
            // A null key deletes the whole section.
            Write(null, null, Section);
        }

        /// <summary>
        /// This method is to check if a Key exists in the .INI file
        /// </summary>
        /// <param name="Key">The Key to be checked</param>
        /// <param name="Section">Section in the .INI file in which the Key is located</param>
        /// <returns>Returns 'true' if Key exists in specified Section in .INI file or
        /// returns 'false' if the Key does not exist in the specified Section</returns>
        public bool KeyExists(string Key, string Section)
        {
            // A key set to an empty string counts as missing.
            return Read(Key, Section).Length > 0;
        }
    }
}
