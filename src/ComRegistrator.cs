/*
 * Registers and unregisters a COM class to run out of process in a DLL surrogate by editing
 * HKEY_CLASSES_ROOT. Enabling links the class's CLSID key to an AppID key with the same GUID and
 * sets DllSurrogate there. Disabling removes both entries.
 */
using Microsoft.Win32;
using System;

namespace SPConnectorLib
{
    static class ComRegistrator {

        public static void EnableDllSurrogate(Type t, string dllSurrogatePath = "") {
            string clsid = GetCLSID(t);
            string defaultProgId = "";

            string key = @"CLSID\" + clsid;
            using (RegistryKey regkey = Registry.ClassesRoot.OpenSubKey(key, true)) {
                // The class must already be registered, otherwise this throws before anything is
                // written.
                if (regkey == null) {
                    throw new Exception(string.Format("Unable to open reg key {0}", key));
                }
                defaultProgId = regkey.GetValue("", "").ToString();

                regkey.SetValue("AppID", clsid, RegistryValueKind.String);
            }

            string key2 = @"AppID\" + clsid;
            using (RegistryKey regkey2 = Registry.ClassesRoot.CreateSubKey(key2)) {
                if (regkey2 == null) {
                    throw new Exception(string.Format("Unable to create reg key {0}", key2));
                }

                regkey2.SetValue("", defaultProgId, RegistryValueKind.String);
                // An empty path, which is the default, selects the system's default surrogate
                // host.
                regkey2.SetValue("DllSurrogate", dllSurrogatePath, RegistryValueKind.String);
            }
        }

        public static void DisableDllSurrogate(Type t) {
            string clsid = GetCLSID(t);

            string key = @"CLSID\" + clsid;
            using (RegistryKey regkey = Registry.ClassesRoot.OpenSubKey(key, true)) {                
                if (regkey != null) {
                    regkey.DeleteValue("AppID", false);
                }
            }

            string key2 = @"AppID\" + clsid;
            // Passing false makes a missing key be ignored, so disabling twice does no harm.
            Registry.ClassesRoot.DeleteSubKeyTree(key2, false); 
        }

        public static string GetCLSID(Type t) {
            // The "B" format gives the braced, hyphenated GUID form used in registry key names.
            return t.GUID.ToString("B");
        }

    }
}
