// Stand-in for the maker's update server, which is not part of this project. It answers the two
// posts of Upgrade.Upgrade on 127.0.0.1 and hands out the component file on any GET.
// Usage: UpgradeServer PORT COMPONENTFILE COMPONENTVERSION [PRODUCT=VERSION...]
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;

namespace UpgradeServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string prefix = "http://127.0.0.1:" + int.Parse(args[0]) + "/";
            string componentFile = args[1];
            string componentVersion = args[2];
            Dictionary<string, string> newest = args.Skip(3).Select(a => a.Split('=', 2)).ToDictionary(p => p[0], p => p[1]);

            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            Console.WriteLine("listening on " + prefix);
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                HttpListenerResponse response = context.Response;
                byte[] body;
                if (context.Request.HttpMethod == "POST")
                {
                    NameValueCollection form = HttpUtility.ParseQueryString(new StreamReader(context.Request.InputStream).ReadToEnd());
                    string answer;
                    if (form["ProductName"] != null)
                    {
                        // "0" tells the client that a newer version exists.
                        bool older = newest.TryGetValue(form["ProductName"], out string last) && IsOlder(form["Version"], last);
                        answer = "<root>" + (older ? "0" : "1") + "</root>";
                    }
                    else
                    {
                        answer = IsOlder(form["v"], componentVersion)
                            ? "<root><up>1</up><url>" + prefix + Path.GetFileName(componentFile) + "</url></root>"
                            : "<root><up>0</up></root>";
                    }
                    body = Encoding.UTF8.GetBytes(answer);
                    response.ContentType = "text/xml";
                }
                else
                {
                    body = File.ReadAllBytes(componentFile);
                    response.ContentType = "text/plain";
                }
                Console.WriteLine(context.Request.HttpMethod + " " + context.Request.Url.AbsolutePath);
                response.OutputStream.Write(body, 0, body.Length);
                response.Close();
            }
        }

        /// <summary>
        /// Compares dotted versions part by part as numbers; a missing part counts as 0.
        /// </summary>
        private static bool IsOlder(string version, string newest)
        {
            int[] a = (version ?? "0").Split('.').Select(int.Parse).ToArray();
            int[] b = newest.Split('.').Select(int.Parse).ToArray();
            for (int i = 0; i < Math.Max(a.Length, b.Length); i++)
            {
                int x = i < a.Length ? a[i] : 0, y = i < b.Length ? b[i] : 0;
                if (x != y) return x < y;
            }
            return false;
        }
    }
}
