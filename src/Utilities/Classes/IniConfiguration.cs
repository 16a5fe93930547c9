using System.Runtime.InteropServices;
using System.Text;


namespace Utilities.Classes
{


    /// <summary>
    /// Thin wrapper over the Win32 profile functions. Every read and write goes straight to the
    /// file on disk, and nothing is cached between calls.
    /// </summary>
    internal class IniConfiguration
    {
        private string _filename;

        #region WIN32 API's
        
        // Some Notes, Actually these are wrappers around the API calls. But c# cant import them
        // as they are, so they need these interface names that actually call the API funtions.
        //
        [DllImport("kernel32")]
        private static extern uint GetPrivateProfileString
            (
                // Section name
                string appName,
                // Key Name
                string keyName,
                // Default Value
                string defaultValue,
                // Allocate our buffer for the return
                [MarshalAs(UnmanagedType.LPStr)]
                StringBuilder buffer,
                // Buffer size
                uint bufferSize,
                // Initialization File's Name
                string fileName
            );

        [DllImport("kernel32")]
        private static extern uint GetPrivateProfileSection
            (
                // Section name
                string appName,
                // Allocate our buffer for the return
                [MarshalAs(UnmanagedType.LPStr)]
                StringBuilder buffer,
                // Buffer size
                uint bufferSize,
                // Initialization File's Name
                string fileName
            );

        [DllImport("kernel32")]
        private static extern uint WritePrivateProfileString
            (
                // Section name
                string appName,
                // Key Name
                string keyName,
                // New String
                string newString,
                // Initialization File's Name
                string fileName
            );
        #endregion
        
        //-------------------
        // Static Helper functions

        private static string GetConfigString(string filename, string section, string key)
        {
            return GetConfigString(filename, section, key, "");
        }

        private static string GetConfigString(string filename, string section, string key, string defaultValue)
        {
            // Values longer than 511 characters come back truncated, because the API copies at
            // most bufferSize characters including the terminating null.
            StringBuilder buf = new StringBuilder(512);

            GetPrivateProfileString(section, key, defaultValue, buf, 512, filename);

            return buf.ToString();
        }

        private static void WriteConfigString(string filename, string section, string key, string newValue)
        {
            WritePrivateProfileString(section, key, newValue, filename);
        }

        private static void DeleteConfigSection(string filename, string section)
        {
            // A null key makes WritePrivateProfileString remove the whole section, with all its
            // keys.
            WritePrivateProfileString(section, null, null, filename);
        }

        private static void DeleteConfigKey(string filename, string section, string key)
        {
            // A null value makes WritePrivateProfileString remove just this key and leave the rest
            // of the section.
            WritePrivateProfileString(section, key, null, filename);
        }

        //-------------------
        public IniConfiguration(string filename)
        {
            this._filename = filename;
        }

        /// <summary>
        /// Each lookup builds a new Section bound only to the file name and the section name. The
        /// section need not exist in the file until a key is written to it.
        /// </summary>
        public Section this[string section]
        {
            get { return new Section(this._filename, section); }
        }

        public void DeleteSection(string section)
        {
            DeleteConfigSection(_filename, section);
        }

        public class Section
        {
            // handle on the internal file
            private string _filename;

            // handle on the current section the Section class is bound to.
            private string _section;

            //set our intial Filename and section to work with.
            public Section(string filename, string section)
            {
                _filename = filename;
                _section = section;
            }

            // Return the value of the current key
            public string this[string key]
            {
                // With this one-argument overload, a missing key reads as the empty string, the
                // same as a key set to empty.
                get { return IniConfiguration.GetConfigString(_filename, _section, key); }
                set { IniConfiguration.WriteConfigString(_filename, _section, key, value); }

            }

            // Return the value of the current key
            public string this[string key, string defaultValue]
            {
                // Passing a sentinel default lets callers tell a missing key apart from one that
                // is present but empty.
                get { return IniConfiguration.GetConfigString(_filename, _section, key, defaultValue); }
            }


            // Delete the key from the particular section.
            public void DeleteKey(string key)
            {
                IniConfiguration.DeleteConfigKey(_filename, _section, key);
            }

            /// <summary>
            /// Integer text counts as true only when it equals 1, so "2" or "-1" read as false.
            /// Otherwise "true" or "false" in any letter case are accepted. Anything else,
            /// including a missing key, gives false.
            /// </summary>
            public bool GetBooleanKey(string key)
            {
                var s = this[key];
                bool b;
                try
                {
                    return int.Parse(s) == 1;
                }
                catch
                {
                    try
                    {
                        b = bool.Parse(s);
                    }
                    catch
                    {
                        return false; // could not parse as an int or bool
                    }
                }
                
                return b;
            }


            public bool GetBooleanKey(string key, string defaultValue)
            {
                var s = this[key, defaultValue];
                bool b;
                try
                {
                    return int.Parse(s) == 1;
                }
                catch
                {
                    try
                    {
                        b = bool.Parse(s);
                    }
                    catch
                    {
                        return false; // could not parse as an int or bool
                    }
                }
                return b;
            }

            /// <summary>
            /// Writes "1" or "0", which GetBooleanKey reads back through its integer branch.
            /// </summary>
            public void SetBooleanKey(string key, bool value)
            {
                if (value)
                    this[key] = "1";
                else
                    this[key] = "0";
            }
        }
    }
}
