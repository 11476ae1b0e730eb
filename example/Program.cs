/*
 * Command-line driver that runs the library's parts one at a time. Main picks a mode from the
 * first argument and the argument count, and each mode prints what the library's static calls
 * return. The plugin mode loads a plug-in assembly by path and drives it only through reflection.
 * The amt mode starts a component upgrade and then watches the component file for a change.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using datalib;

namespace Example
{
    public static class Program
    {
        private const string USAGE = "usage: example rsa TEXT | validata TIMEURL CHECKURL FOLDER KEY NAME EMAIL PLUGINID"
            + " | plugin DLL PRODUCT PAGEFILE [COUNT] | update URL PRODUCT VERSION [KEY=VALUE...] | amt URL";

        public static int Main(string[] args)
        {
            // A mode matches only with its exact argument count; anything else, including no
            // arguments, prints the usage text and returns 1.
            switch (args.Length > 0 ? args[0] : "")
            {
                case "rsa" when args.Length == 2:
                    Rsa(args[1]);
                    return 0;
                case "validata" when args.Length == 8:
                    Validate(args);
                    return 0;
                case "plugin" when args.Length == 4 || args.Length == 5:
                    // Without a COUNT, indexes 0 to 2 are parsed; a COUNT that is not an integer
                    // throws from int.Parse.
                    Plugin(args[1], args[2], args[3], args.Length == 5 ? int.Parse(args[4]) : 3);
                    return 0;
                case "update" when args.Length >= 4:
                    // Each extra argument is split at its first '=', so "a=b=c" gives key a and
                    // value "b=c", and one without '=' gets an empty value; a repeated key makes
                    // ToDictionary throw.
                    Dictionary<string, string> values = args.Skip(4).Select(a => a.Split('=', 2)).ToDictionary(p => p[0], p => p.Length > 1 ? p[1] : "");
                    Console.WriteLine(Upgrade.Upgrade.CheckUpdate(args[1], args[2], args[3], values) == Upgrade.Upgrade.HASNEW ? "HASNEW" : "ISLAST");
                    return 0;
                case "amt" when args.Length == 2:
                    Amt(args[1]);
                    return 0;
                default:
                    Console.WriteLine(USAGE);
                    return 1;
            }
        }

        private static void Rsa(string text)
        {
            string l = RSA.RSA.LRSAEncrypt(text);
            string d = RSA.RSA.DRSAEncrypt(text);
            Console.WriteLine("LRSAEncrypt: " + l);
            Console.WriteLine("DRSAEncrypt: " + d);
            Console.WriteLine("RSADecrypt(L): " + RSA.RSA.RSADecrypt(l));
            Console.WriteLine("RSADecrypt(D): " + RSA.RSA.RSADecrypt(d));
        }

        private static void Validate(string[] a)
        {
            // The arguments keep their USAGE positions; the check URL in a[2] is also passed as
            // the register URL of RegisterApp and RegisterDll.
            Console.WriteLine("CheckRegister: " + Validata.CheckRegister(a[1], a[2], a[3]));
            Console.WriteLine("RegisterApp: " + Validata.RegisterApp(a[1], a[2], a[3], a[4], a[5], a[6]));
            Console.WriteLine("RegisterDll: " + Validata.RegisterDll(a[2], a[3], a[4], a[5], a[6]));
            Console.WriteLine("GetWelrivexCountForTry: " + Validata.GetWelrivexCountForTry());
            Console.WriteLine("GetSN: " + Validata.GetSN(a[3]));
            Console.WriteLine("InstallATryPlugin: " + Validata.InstallATryPlugin(a[1], a[3], a[7]));
            Console.WriteLine("RemoveAPlugin: " + Validata.RemoveAPlugin(a[3], a[7]));
        }

        /// <summary>
        /// Does the host program's part: loads the plug-in from its own DLL and calls it by name.
        /// </summary>
        private static void Plugin(string dll, string product, string pageFile, int count)
        {
            // Passing true makes GetType throw if the type is missing, so a wrong DLL fails here
            // instead of at the first call.
            Type type = Assembly.LoadFrom(Path.GetFullPath(dll)).GetType("PluginForWelriVex.ParseHelper", true);
            object helper = Activator.CreateInstance(type);
            // The method is looked up by name on each call; null arguments suit the parameterless
            // getters.
            Func<string, object[], object> call = (name, callArgs) => type.GetMethod(name).Invoke(helper, callArgs);
            foreach (string name in new[] { "GetName", "GetSiteName", "GetProductName", "GetChargingMode", "GetPlugInInfo" })
            {
                Console.WriteLine(name + ": " + call(name, null));
            }
            Console.WriteLine("GetUrl: " + call("GetUrl", new object[] { product }));
            string page = File.ReadAllText(pageFile);
            for (int i = 0; i < count; i++)
            {
                // Parser takes the page and a result index, and an empty dictionary marks an index
                // past the last result.
                var fields = (Dictionary<string, string>)call("Parser", new object[] { page, i });
                Console.WriteLine(i + ": " + (fields.Count == 0 ? "no result" : string.Join(", ", fields.Select(f => f.Key + "=" + f.Value))));
            }
        }

        /// <summary>
        /// Starts the component upgrade and waits a few seconds for amtlit.dll beside this program to be replaced.
        /// </summary>
        private static void Amt(string url)
        {
            string dll = Path.Combine(AppContext.BaseDirectory, "amtlit.dll");
            // A missing file gives a fixed placeholder time, so if the component is absent now,
            // any file that appears counts as replaced.
            DateTime before = File.GetLastWriteTimeUtc(dll);
            Validata.CheckAmtUpgrade(url);
            // The file is checked 50 times, 100 ms apart, about five seconds in all, since the
            // replacement can land after CheckAmtUpgrade returns.
            for (int i = 0; i < 50; i++)
            {
                if (File.Exists(dll) && File.GetLastWriteTimeUtc(dll) != before)
                {
                    Console.WriteLine("amtlit.dll replaced: " + dll);
                    return;
                }
                Thread.Sleep(100);
            }
            Console.WriteLine("amtlit.dll not replaced");
        }
    }
}
