/*
 * Stores and reads licence data as string values under HKEY_CURRENT_USER\Software\RapidDict: curK
 * holds the value passed as localDm, and curL holds the licence string encrypted by
 * EncryptOperation.
 */
using Microsoft.Win32;
using RapidDict.Variable;

namespace RapidDict.Model
{
    internal class RegistryOperation
    {
        EncryptOperation enc = new EncryptOperation();
        private string REG = "Software\\RapidDict";

        internal void MakeNewRegData(string licenseStr, string localDm)
        {
            // The plain licence string is also kept in Si.indivisualKey before the registry
            // writes.
            RapidDict.Variable.Si.indivisualKey = licenseStr;
            WriteRegkey(REG, "curK", localDm);
            WriteRegkey(REG, "curL", enc.GetEncString(licenseStr));
        }

        private void WriteRegkey(string keyName, string name, string value)
        {
            Registry.CurrentUser.CreateSubKey(keyName).SetValue(name, value);
        }

        internal string GetRegkeyK()
        {
            return GetRegkey(REG, "curK");
        }

        internal string GetRegkeyL()
        {
            return GetRegkey(REG, "curL");
        }

        /// <summary>
        /// Returns null when the key is missing or the named value is absent; a value of a
        /// non-string type makes the cast throw.
        /// </summary>
        internal string GetRegkey(string keyName, string value)
        {
            var subkey = Registry.CurrentUser.OpenSubKey(keyName, false);
            if (subkey == null)
            {
                return null;
            }

            var obj = (string)subkey.GetValue(value);
            subkey.Close();
            return obj;
        }
    }
}
