/*
 * Tests the two upgrade calls against a small loopback HTTP server that answers through a lambda
 * and keeps each request body. One test checks the form CheckUpdate posts and which answers give
 * HASNEW or ISLAST. The other lets CheckAmtUpgrade download a component over the amtlit.dll in the
 * test folder. The shared collection name makes xUnit run these tests one at a time with
 * ValidataTests.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using datalib;
using Xunit;

namespace Tests
{
    [Collection("amtlit.dll")]
    public class UpgradeTests
    {
        /// <summary>
        /// Answers each request on a free port of 127.0.0.1 with what answer gives for its method
        /// and body, and records the bodies posted.
        /// </summary>
        private sealed class Server : IDisposable
        {
            private readonly HttpListener listener = new HttpListener();
            public readonly string Url;
            public readonly StringBuilder Posted = new StringBuilder();

            public Server(Func<string, string, byte[]> answer)
            {
                // Port 0 makes the system pick a free port, which is read and then released for
                // the HttpListener to take.
                TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                Url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
                probe.Stop();
                listener.Prefixes.Add(Url);
                listener.Start();
                Task.Run(() =>
                {
                    while (listener.IsListening)
                    {
                        HttpListenerContext context = listener.GetContext();
                        string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                        // Each body ends with a newline, so a test can match one whole post; the
                        // lock covers tests reading while the loop appends.
                        lock (Posted) Posted.Append(body + "\n");
                        byte[] data = answer(context.Request.HttpMethod, body);
                        context.Response.ContentType = "text/plain";
                        context.Response.OutputStream.Write(data, 0, data.Length);
                        context.Response.Close();
                    }
                });
            }

            public void Dispose() => listener.Close();
        }

        [Fact]
        public void CheckUpdateSendsItsFieldsAndReadsTheRootElement()
        {
            // The text around the root element shows that only its content decides the result, and
            // "0" there means HASNEW.
            using (Server server = new Server((method, body) => Encoding.UTF8.GetBytes(body.Contains("Version=1.0") ? "<?xml?>x<root>0</root>y" : "<root>1</root>")))
            {
                var values = new System.Collections.Generic.Dictionary<string, string> { { "user", "me" } };
                Assert.Equal(Upgrade.Upgrade.HASNEW, Upgrade.Upgrade.CheckUpdate(server.Url, "Plugin_Amazon", "1.0", values));
                Assert.Equal(Upgrade.Upgrade.ISLAST, Upgrade.Upgrade.CheckUpdate(server.Url, "Plugin_Amazon", "2.0"));
                // The form sends ProductName and Version first, then the extra values.
                Assert.Contains("ProductName=Plugin_Amazon&Version=1.0&user=me\n", server.Posted.ToString());
            }
        }

        [Fact]
        public void CheckAmtUpgradeReplacesTheComponentWithoutTemp()
        {
            string dll = Path.Combine(AppContext.BaseDirectory, "amtlit.dll");
            byte[] component = File.ReadAllBytes(dll);
            DateTime before = File.GetLastWriteTimeUtc(dll);
            string temp = Environment.GetEnvironmentVariable("TEMP");
            // TEMP is cleared so the upgrade must work without it; finally restores it.
            Environment.SetEnvironmentVariable("TEMP", null);
            try
            {
                // server is declared first so the lambda can read server.Url, which it does only
                // on a request, after the assignment.
                Server server = null;
                // GET returns the current component's own bytes, so the content stays equal and
                // only the write time shows the rewrite.
                using (server = new Server((method, body) => method == "GET" ? component
                    : Encoding.UTF8.GetBytes("<root><up>1</up><url>" + server.Url + "amtlit.dll</url></root>")))
                {
                    Validata.CheckAmtUpgrade(server.Url);
                    for (int i = 0; i < 100 && !(File.Exists(dll) && File.GetLastWriteTimeUtc(dll) != before); i++)
                    {
                        Thread.Sleep(50);
                    }
                    Assert.NotEqual(before, File.GetLastWriteTimeUtc(dll));
                    Assert.Equal(component, File.ReadAllBytes(dll));
                    Assert.StartsWith("v=1.0\n", server.Posted.ToString());
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable("TEMP", temp);
            }
        }
    }
}
