using System;
using System.Collections.Generic;
using Microsoft.Win32;
using Localization;

namespace App
{
    /// <summary>
    /// This class is used to manage configuration registry values
    /// </summary>
    public class LicenseSettings
    {
        // configuration values
        private int e_repeat;           // GIF repeat count
        /// <summary>
        /// Each field mirrors one value under the same registry subkey and is filled by
        /// LoadDefaults in the constructor.
        /// </summary>
        private int e_frameDelay;       // GIF frame delay
        private int e_pixelSize;        // export pixel size
        private bool e_lineJoining;     // line joining state
        private int e_undoLimit;        // undo limit
        private string e_licenseKey;    // license key
        private string e_licenseCode;   // license code

        /// <summary>
        /// Creates instance of configuration
        /// </summary>
        public LicenseSettings()
        {
            // load configuration
            LoadDefaults();
        }

        /// <summary>
        /// Converts boolean value to registry value
        /// </summary>
        /// <param name="c_input">Original value</param>
        /// <returns>Registry value</returns>
        public int BoolToInt(bool c_input)
        {
            // process retrun
            if (c_input) return 1;
            // Registry flags are stored as DWORD 1 or 0; IntToBool reads any non-zero value as
            // true.
            return 0;
        }

        /// <summary>
        /// Converts registry value to boolean value
        /// </summary>
        /// <param name="c_input">Registry value</param>
        /// <returns>Original value</returns>
        public bool IntToBool(int c_input)
        {
            // process return
            return (c_input != 0);
        }

        /// <summary>
        /// Saves configuration to registry
        /// </summary>
        /// <returns>True if success, false if no access</returns>
        public bool SaveAll()
        {
            // loop to save all and return sum
            bool f_ret = true;
            // The &= keeps going after a failed write, so every value is attempted and the result
            // is false if any one failed.
            f_ret &= WriteRegistryInt(StringTable.DecodedString313(), e_repeat);
            f_ret &= WriteRegistryInt(StringTable.DecodedString314(), e_frameDelay);
            f_ret &= WriteRegistryInt(StringTable.DecodedString315(), e_pixelSize);
            f_ret &= WriteRegistryInt(StringTable.DecodedString315(), e_pixelSize);
            f_ret &= WriteRegistryInt(StringTable.DecodedString316(), BoolToInt(e_lineJoining));
            f_ret &= WriteRegistryInt(StringTable.DecodedString317(), e_undoLimit);
            f_ret &= WriteRegistryString(StringTable.DecodedString318(), e_licenseKey);
            f_ret &= WriteRegistryString(StringTable.DecodedString319(), e_licenseCode);
            return f_ret;
        }

        /// <summary>
        /// Gets current GIF repeat count
        /// </summary>
        /// <returns>GIF repeat count</returns>
        public int GetRepeat()
        {
            return e_repeat;
        }

        /// <summary>
        /// Gets current GIF frame delay
        /// </summary>
        /// <returns>GIF frame delay</returns>
        public int GetFrameDelay()
        {
            return e_frameDelay;
        }

        /// <summary>
        /// Gets current line joining state
        /// </summary>
        /// <returns>Line joining state</returns>
        public bool IsLineJoining()
        {
            return e_lineJoining;
        }

        /// <summary>
        /// Sets line joining state
        /// </summary>
        /// <param name="c_input">Line joining state</param>
        public void SetLineJoining(bool c_input)
        {
            // set line joining variable
            e_lineJoining = c_input;
        }

        /// <summary>
        /// Sets GIF repeat count
        /// </summary>
        /// <param name="c_input">GIF repeat count</param>
        public void SetRepeat(int c_input)
        {
            // set GIF repeat count variable
            e_repeat = c_input;
        }

        /// <summary>
        /// Sets license key
        /// </summary>
        /// <param name="c_input">License key</param>
        public void SetLicenseKey(string c_input)
        {
            // set license key variable
            e_licenseKey = c_input;
        }

        /// <summary>
        /// Gets license key
        /// </summary>
        /// <returns>License key</returns>
        public string GetLicenseKey()
        {
            return e_licenseKey;
        }

        /// <summary>
        /// Gets license code
        /// </summary>
        /// <returns>License code</returns>
        public string GetLicenseCode()
        {
            return e_licenseCode;
        }

        /// <summary>
        /// Sets license code
        /// </summary>
        /// <param name="c_input">License code</param>
        public void SetLicenseCode(string c_input)
        {
            // set license code variable
            e_licenseCode = c_input;
        }

        /// <summary>
        /// Sets GIF frame delay
        /// </summary>
        /// <param name="c_input">GIF frame delay</param>
        public void SetFrameDelay(int c_input)
        {
            // set GIF frame delay variable
            e_frameDelay = c_input;
        }

        /// <summary>
        /// Sets export pixel size
        /// </summary>
        /// <param name="c_input">Export pixel size</param>
        public void SetPixelSize(int c_input)
        {
            // validate value
            if (c_input < 1) c_input = 1;

            // set export pixel size variable
            e_pixelSize = c_input;
        }

        /// <summary>
        /// Gets export pixel size
        /// </summary>
        /// <returns>Export pixel size</returns>
        public int GetPixelSize()
        {
            return e_pixelSize;
        }

        /// <summary>
        /// Sets undo limit
        /// </summary>
        /// <param name="c_input">Undo limit</param>
        public void SetUndoLimit(int c_input)
        {
            // set undo limit
            e_undoLimit = c_input;
        }

        /// <summary>
        /// Gets undo limit
        /// </summary>
        /// <returns>Undo limit</returns>
        public int GetUndoLimit()
        {
            return e_undoLimit;
        }

        /// <summary>
        /// Validates license key
        /// </summary>
        /// <param name="c_name">License name</param>
        /// <param name="c_code">License code</param>
        /// <returns>True if valid, false if not</returns>
        private bool ValidateKey(string c_name, string c_code)
        {
            // normalize name
            string f_nub = c_name;
            // f_i is not advanced in this loop, so short names are padded with the same digit:
            // "Bob" becomes "Bob00000". A null name throws here; the caller catches it.
            int f_i = 0;
            while (f_nub.Length < 8) f_nub += f_i.ToString();

            // calculate sum of first eight letters
            uint f_sum = 0;
            // Only the first eight characters count, so names that share them give the same sum.
            for (f_i = 0; f_i < 8; f_i++)
                f_sum += f_nub[f_i];

            // get first and last chars
            char f_start = c_name[0];
            // Uses the unpadded name, first and last character; an empty name throws
            // IndexOutOfRangeException, caught by the caller.
            char f_middle = c_name[c_name.Length - 1];

            // calculate mask for password encoding
            char f_mask = (char)((f_start + f_middle) % 256);

            // generate password
            string f_pass = StringTable.DecodedString41();
            // Each of the eight characters is XORed with the mask, cut to a byte and formatted
            // with the shared format string; the Substring(16) below assumes this prefix is 16
            // characters long.
            for (f_i = 0; f_i < 8; f_i++)
                f_pass += ((byte)(f_nub[f_i] ^ f_mask)).ToString(StringTable.DecodedString320());
    
            // check password
            if (!c_code.StartsWith(f_pass)) return false;

            // ignore password
            c_code = c_code.Substring(16);

            // remove keygen hash input
            int f_index;
            // Anything from the marker onward is dropped before the rest is read as hex.
            if ((f_index = c_code.IndexOf(StringTable.DecodedString321())) != -1)
                c_code = c_code.Remove(f_index);

            // check divider
            UInt64 f_divider = Convert.ToUInt64(c_code, 16);
            // The remaining hex must parse as a UInt64 and be a multiple of both the name sum and
            // 12345678. Empty, non-hex or too-long input makes Convert throw, which the caller
            // turns into false.
            if (f_divider % f_sum != 0) return false;
            if (f_divider % 12345678 != 0) return false;

            // return true on correct code
            return true;
        }

        /// <summary>
        /// Checks if activated
        /// </summary>
        /// <returns>True if activated, false if not</returns>
        public bool IsLicenseValid()
        {
            // open key
            RegistryKey c_key = Registry.CurrentUser.OpenSubKey(StringTable.DecodedString322(), false);
            // A missing parent key or subkey means nothing is stored, so there is no license.
            if (c_key == null) return false;
            c_key = c_key.OpenSubKey(StringTable.DecodedString48());
            if (c_key == null) return false;

            // check variables
            try
            {
                // A missing value gives null and a non-string value throws on the cast; both end
                // as false through ValidateKey or the catch.
                string f_nub = (string)c_key.GetValue(StringTable.DecodedString318());
                string f_nuc = (string)c_key.GetValue(StringTable.DecodedString319());
                return ValidateKey(f_nub, f_nuc);
            }
            catch (Exception)
            {
                // Any failure while reading or checking counts as an invalid license rather than
                // an error.
                return false;
            }
        }

        /// <summary>
        /// Gets value from registry
        /// </summary>
        /// <param name="c_value">Value name</param>
        /// <returns>Value on success, -1 if not valid</returns>
        public int ReadRegistryInt(string c_value)
        {
            try
            {
                // get key
                using (RegistryKey c_parent = Registry.CurrentUser.OpenSubKey(StringTable.DecodedString322(), false))
                {
                    if (c_parent == null) return -1;
                    using (RegistryKey c_key = c_parent.OpenSubKey(StringTable.DecodedString48()))
                    {
                        if (c_key == null) return -1;

                        // get value
                        int f_ret = (int)c_key.GetValue(c_value);
                        return f_ret;
                    }
                }
            }
            catch (Exception)
            {
                // return empty 
                return -1;
            }
        }

        /// <summary>
        /// Gets string value from registry
        /// </summary>
        /// <param name="c_value">Name of string</param>
        /// <returns>String on success, null if not valid</returns>
        public string ReadRegistryString(string c_value)
        {
            try
            {
                // get key
                RegistryKey c_key = Registry.CurrentUser.OpenSubKey(StringTable.DecodedString322(), false);
                // Null means missing key, missing value or a non-string value; LoadDefaults treats
                // all of these alike.
                if (c_key == null) return null;
                c_key = c_key.OpenSubKey(StringTable.DecodedString48());
                if (c_key == null) return null;

                // get value
                return (string)c_key.GetValue(c_value);
            }
            catch (Exception)
            {
                // return empty 
                return null;
            }
        }

        /// <summary>
        /// Loads configuration from registry using defaults on wrong values
        /// </summary>
        public void LoadDefaults()
        {
            // load state things
            if ((e_repeat = ReadRegistryInt(StringTable.DecodedString313())) == -1)
            {
                // Missing or unreadable values get a default that is written back at once, so the
                // next start finds them. If the write fails, the default is still used for this
                // session.
                e_repeat = 0;
                WriteRegistryInt(StringTable.DecodedString313(), e_repeat);
            }

            if ((e_frameDelay = ReadRegistryInt(StringTable.DecodedString314())) == -1)
            {
                e_frameDelay = 80;
                WriteRegistryInt(StringTable.DecodedString314(), e_frameDelay);
            }

            if ((e_pixelSize = ReadRegistryInt(StringTable.DecodedString315())) == -1)
            {
                e_pixelSize = 1;
                WriteRegistryInt(StringTable.DecodedString315(), e_pixelSize);
            }

            // The flag goes through a temporary because the field is a bool and -1 has to be
            // caught before conversion.
            int f_value;
            if ((f_value = ReadRegistryInt(StringTable.DecodedString316())) == -1)
            {
                e_lineJoining = false;
                WriteRegistryInt(StringTable.DecodedString316(), BoolToInt(e_lineJoining));
            }
            else e_lineJoining = IntToBool(f_value);

            if ((e_undoLimit = ReadRegistryInt(StringTable.DecodedString317())) == -1)
            {
                // The default undo limit is 250000.
                e_undoLimit = 250000;
                WriteRegistryInt(StringTable.DecodedString317(), e_undoLimit);
            }

            // license key and code
            if ((e_licenseKey = ReadRegistryString(StringTable.DecodedString318())) == null)
            {
                // Both license strings default to the same table string, so a fresh install has a
                // stored key and code that ValidateKey can still reject.
                e_licenseKey = StringTable.DecodedString41();
                WriteRegistryString(StringTable.DecodedString318(), e_licenseKey);
            }
            if ((e_licenseCode = ReadRegistryString(StringTable.DecodedString319())) == null)
            {
                e_licenseCode = StringTable.DecodedString41();
                WriteRegistryString(StringTable.DecodedString319(), e_licenseCode);
            }
        }

        /// <summary>
        /// Sets value to registry
        /// </summary>
        /// <param name="c_value">Value name</param>
        /// <param name="c_data">Data to add</param>
        /// <returns>True on success, false if not valid</returns>
        public bool WriteRegistryInt(string c_value, int c_data)
        {
            try
            {
                // set key
                using (RegistryKey c_parent = Registry.CurrentUser.OpenSubKey(StringTable.DecodedString322(), true))
                {
                    // Only the subkey is created; if the parent key is absent, nothing is written
                    // and the method returns false.
                    if (c_parent == null) return false;
                    // CreateSubKey makes sure the subkey exists; its returned handle is closed and
                    // the key is reopened for writing.
                    c_parent.CreateSubKey(StringTable.DecodedString48()).Close();
                    using (RegistryKey c_key = c_parent.OpenSubKey(StringTable.DecodedString48(), true))
                    {
                        if (c_key == null) return false;

                        // set value
                        c_key.SetValue(c_value, c_data);
                        return true;
                    }
                }
            }
            catch (Exception)
            {
                // return empty 
                return false;
            }
        }

        /// <summary>
        /// Sets string value to registry
        /// </summary>
        /// <param name="c_value">String name</param>
        /// <param name="c_data">Data to add</param>
        /// <returns>True on success, false if not valid</returns>
        public bool WriteRegistryString(string c_value, string c_data)
        {
            try
            {
                // set key
                RegistryKey c_key = Registry.CurrentUser.OpenSubKey(StringTable.DecodedString322(), true);
                if (c_key == null) return false;
                c_key.CreateSubKey(StringTable.DecodedString48());
                c_key = c_key.OpenSubKey(StringTable.DecodedString48(), true);
                if (c_key == null) return false;

                // set value
                c_key.SetValue(c_value, c_data);
                return true;
            }
            catch (Exception)
            {
                // return empty 
                return false;
            }
        }
    }
}
