// Stand-in for the licence component amtlit.dll, which is not part of this project. It holds only
// the members that datalib.Validata calls and always refuses: no registration, no trial, no key.
using System;
using System.Security.Cryptography;
using System.Text;

namespace amtlit
{
    public class Amtlit
    {
        private const string REFUSED = "0";

        public string CheckRegister(string httpTimeGet, string httpCheckAppUrl, string path)
        {
            return REFUSED;
        }

        public string RegisterApp(string getTimeUrl, string httpRegister, string path, string key, string name, string email)
        {
            return REFUSED;
        }

        public string RegisterDll(string httpRegisterDll, string path, string key, string name, string email)
        {
            return REFUSED;
        }

        public int GetWelrivexCountForTry()
        {
            return 0;
        }

        /// <summary>
        /// The serial is the hash of this machine's name, as upper-case hex.
        /// </summary>
        public string GetSN(string path)
        {
            return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(Environment.MachineName)));
        }

        public string InstallATryPlugin(string httpTimeGet, string path, string id)
        {
            return REFUSED;
        }

        public string RemoveAPlugin(string path, string id)
        {
            return REFUSED;
        }

        public string GetVersion()
        {
            return "1.0";
        }
    }
}
