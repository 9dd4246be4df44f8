using System;
using Microsoft.Win32;

namespace UnInstaller
{
    class UIDGenerator
    {
        /// <summary>
        /// Returns the user ID stored in the registry.
        /// If no user ID is stored yet, a new one is generated and saved.
        /// </summary>
        public string GenerateUserID()
        {
            // CreateSubKey opens the key or creates it, so a first run still has a key to read and
            // write.
            RegistryKey key = Registry.CurrentUser.CreateSubKey("Software\\Microsoft\\Norvanor");

            try
            {
                // When "uid" is absent GetValue returns null and ToString throws; the empty catch
                // then falls through to generate and store a new ID.
                return key.GetValue("uid").ToString();
            }
            catch (Exception){}
            finally
            {
                key.Close();
            }
            
            string nuid = Guid.NewGuid().ToString();
            nuid = nuid.Replace("}", "");
            nuid = nuid.Replace("{", "");
            // With braces and hyphens stripped, only hex digits remain, so the ID can go into a
            // URL query string unescaped.
            nuid = nuid.Replace("-", "");

            if (nuid.Length > 30)
            {
                nuid = nuid.Substring(0, 30);
            }

            _SaveUserID(nuid);

            return nuid;
        }

        private void _SaveUserID(string id)
        {
            RegistryKey key = Registry.CurrentUser.CreateSubKey("Software\\Microsoft\\Norvanor");
            key.SetValue("uid", id);
            key.Close();
        }
    }
}
