/*
 * Forwards registration, serial-number and plugin requests to a class that is loaded at run time
 * from amtlit.dll in the application's base directory. Each public wrapper packs its arguments
 * into an object array, in the order the target method takes them. It passes that array to
 * InvokeMethod with a method name taken from the private constants. InvokeMethod reads the file,
 * loads the assembly from its bytes, creates an amtlit.Amtlit instance, calls the named method and
 * returns the result as a string. CheckAmtUpgrade asks the loaded class for its version and hands
 * that to the upgrade check.
 */
using System;
using System.IO;
using System.Reflection;

namespace datalib
{
    public class Validata
    {
        /// <summary>
        /// The method-name constants must match the public method names on the loaded type exactly,
        /// because GetMethod looks them up by string.
        /// </summary>
        private const string nameType = "amtlit.Amtlit";
        private const string checkMethod = "CheckRegister";
        private const string registerAppMethod = "RegisterApp";
        private const string registerDllMethod = "RegisterDll";
        private const string getVersionMethod = "GetVersion";
        private const string GetWelrivexCount = "GetWelrivexCountForTry";
        private const string GETSN = "GetSN";
        private const string INSTALLATRYPLUGIN = "InstallATryPlugin";
        private const string REMOVEATRYPLUGIN = "RemoveAPlugin";

        /// <summary>
        /// These result codes are public so callers can compare returned strings against them. OK
        /// and TLESS are both "1", and FAIL and TOVER are both "0", so a caller must know which
        /// method produced a value to read it.
        /// </summary>
        public const string TOVER = "0";
        public const string TLESS = "1";
        public const string TNORMAL = "2";
        public const string ROVER = "3";
        public const string RLESS = "4";
        public const string RNORMAL = "5";
        public const string NOFILE = "6";
        public const string OK = "1";
        public const string FAIL = "0";

        private const string SHUTDOWNMSG = "-1";

        /// <summary>
        /// 检查是否注册
        /// </summary>
        /// <param name="httpTimeGet">获取服务器时间的地址</param>
        /// <param name="httpCheckAppUrl">检查端口的地址</param>
        /// <param name="path">目录</param>
        /// <returns>返回检验结果</returns>
        public static string CheckRegister(string httpTimeGet, string httpCheckAppUrl, string path)
        {            
            return InvokeMethod(checkMethod, new object[] { httpTimeGet, httpCheckAppUrl, path });
        }

        /// <summary>
        /// 注册应用端口
        /// </summary>
        /// <param name="getTimeUrl">获取服务器时间的地址</param>
        /// <param name="httpRegister">注册的链接地址</param>
        /// <param name="path">目录</param>
        /// <param name="key">注册码</param>
        /// <param name="name">姓名</param>
        /// <param name="email">email</param>
        public static string RegisterApp(string getTimeUrl, string httpRegister, string path, string key, string name, string email)
        {
            return InvokeMethod(registerAppMethod, new object[] { getTimeUrl, httpRegister, path, key, name, email });
        }

        /// <summary>
        /// 注册库端口
        /// </summary>
        /// <param name="httpRegisterDll">注册的链接地址</param>
        /// <param name="path">目录</param>
        /// <param name="key">注册码</param>
        /// <param name="name">姓名</param>
        /// <param name="email">email</param>
        public static string RegisterDll(string httpRegisterDll, string path, string key, string name, string email)
        {
            return InvokeMethod(registerDllMethod, new object[] { httpRegisterDll, path, key, name, email });
        }

        public static int GetWelrivexCountForTry()
        {
            // The called method's result is turned into text by ToString and then parsed back, so
            // Int32.Parse throws FormatException when that text is not an integer.
            string rt = InvokeMethod(GetWelrivexCount, new object[] { });
            return Int32.Parse(rt);
        }

        /// <summary>
        /// 获取机器序列号。
        /// </summary>
        public static string GetSN(string path)
        {
            return InvokeMethod(GETSN, new object[] { path });
        }

        /// <summary>
        /// 安装试用插件
        /// </summary>
        /// <param name="id">插件的名字。用于区分同一个客户端安装多个插件时对应的文件不同。</param>
        public static string InstallATryPlugin(string httpTimeGet, string path, string id)
        {
            return InvokeMethod(INSTALLATRYPLUGIN, new object[] { httpTimeGet, path, id });
        }

        /// <summary>
        /// 删除插件文件。
        /// </summary>
        public static string RemoveAPlugin(string path, string id)
        {
            return InvokeMethod(REMOVEATRYPLUGIN, new object[] { path, id });
        }

        private static string InvokeMethod(string methodName, object[] objParam)
        {
            try
            {
                // The file is read again on every call, so each call loads the assembly afresh and
                // creates a new instance; nothing is kept between calls.
                string cldll = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "amtlit.dll");
                
                //加载amtlit.dll文件
                byte[] outParam = File.ReadAllBytes(cldll);
                // Loading from a byte array rather than from a path means the file on disk is not
                // held open after it has been read.
                Assembly assem = Assembly.Load(outParam);

                Type t = assem.GetType(nameType);
                object obj = Activator.CreateInstance(t);
                // GetMethod matches a public method by name only: it throws
                // AmbiguousMatchException if the name has several overloads, and it returns null
                // if there is none.
                MethodInfo meth = t.GetMethod(methodName);
                // Invoke wraps any exception thrown by the called method in
                // TargetInvocationException.
                return meth.Invoke(obj, objParam).ToString();
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }


        public static void CheckAmtUpgrade(string httpUrl)
        {
            string version;
            try
            {
                version = InvokeMethod(getVersionMethod, new object[] { });
            }
            catch (Exception )
            {
                // If the version cannot be fetched for any reason, such as amtlit.dll being
                // absent, "1" is used so that the upgrade check still runs.
                version = "1";
            }

            Upgrade.Upgrade.CheckAmtUpgrade(httpUrl,version);
          
        }
    }
}
