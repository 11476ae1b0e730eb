/*
 * Queries an update server with form-encoded HTTP POST requests and reads an XML reply wrapped in
 * a root element. CheckUpdate sends the product name, version and any extra pairs, then maps the
 * reply's root text to a status constant. CheckAmtUpgrade sends a version code; when the first
 * child of the reply says "1", it hands the next sibling's URL to a background thread. That thread
 * downloads into a temp file, then replaces amtlit.dll in the application base directory. Both
 * checks use HttpPost, which passes the response through TextToXml to keep only the root span
 * before parsing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using System.Xml;
using System.IO;
using System.Threading;

namespace Upgrade
{
    public class Upgrade
    {
        /// <summary>
        /// Status codes that callers compare against the value returned by CheckUpdate.
        /// </summary>
        public const int ISLAST = 0;
        public const int HASNEW = 1;
        public const int ERROR = -1;
        public static int CheckUpdate(string updateUrl, string ProductName, string Version,
            Dictionary<string, string> valuesDictionary=null)
        {
            // Each key and value is URL-encoded so that an & or = inside it cannot split the form
            // body; for example, ProductName "A B" becomes "ProductName=A+B".
            StringBuilder urlBuffer = new StringBuilder(128);
            urlBuffer.Append("ProductName=" + WebUtility.UrlEncode(ProductName));
            urlBuffer.Append("&Version=" + WebUtility.UrlEncode(Version));
            if (valuesDictionary != null)
            {
                string[] keyList=valuesDictionary.Keys.ToArray();
                foreach (string key in keyList)
                {
                    urlBuffer.Append("&" + WebUtility.UrlEncode(key) + "=" + WebUtility.UrlEncode(valuesDictionary[key]));
                }
            }

            try
            {                
                //向后台请求
                string str = HttpPost(updateUrl, urlBuffer.ToString());
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(str);
                XmlElement root = doc.DocumentElement;
                // Only the combined text of the whole root is compared, so a reply of
                // "<root>0</root>" gives HASNEW and any other text gives ISLAST. An empty result
                // from TextToXml makes LoadXml throw, and that exception reaches the caller.
                string HasUpdate = root.InnerText;
                if (HasUpdate.Equals("0"))
                {
                    return HASNEW;
                }
                else
                {
                    return ISLAST;
                }
            }
            catch (Exception ex)
            {
               throw ex;
            }
        }

        /// <summary>
        /// Sends Data as a UTF-8 form body and returns only the root fragment of the response, or
        /// an empty string if there is none. ContentLength is taken from the encoded byte count, so
        /// multi-byte characters are sized correctly.
        /// </summary>
        private static string HttpPost(string url, string Data)
        {
            // 根据URL实例化WebRequest类对象
            WebRequest req = WebRequest.Create(url);   // 从指定的URL派生请求  
            req.Method = "POST";                       // 继承自WebRequest类的POST方法
            byte[] PostData = new UTF8Encoding().GetBytes(Data);  // 将字符串转换成应用程序接口(API)需要的格式
            req.ContentType = "application/x-www-form-urlencoded";//请求采用表单方式POST
            req.ContentLength = PostData.Length;                  //指定发送数据的字节大小
            // 创建Stream对象，获得HTTP请求的输出流
            using Stream newStream = req.GetRequestStream();
            // 使用Write方法向请求中写入参数和用户编码         
            newStream.Write(PostData, 0, PostData.Length);
            newStream.Close();// 关闭此数据流对象
            // 通过GetResponse方法得到响应对象
            using WebResponse resp = req.GetResponse();
            // 实例化 StreamReader 类对象
            using StreamReader sReader = new StreamReader(resp.GetResponseStream(), Encoding.UTF8);
            //返回页面HTML代码
            string str = sReader.ReadToEnd();
            sReader.Close();
            resp.Close();
            return TextToXml(str);
        }

        public static void CheckAmtUpgrade(string httpUrl, string versionCode)
        {
            try
            {
                // The reply is expected to hold "1" in the root's first child and the download URL
                // in the next sibling. Any failure here, including a network error, an empty reply
                // or a missing child, is caught and printed to the console rather than thrown.
                string data = "v=" + WebUtility.UrlEncode(versionCode);
                string str = HttpPost(httpUrl, data); 
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(str);
                XmlElement root = doc.DocumentElement;

                XmlNode up = root.FirstChild;
                if (up.InnerText.Equals("1"))
                {
                    UpgradeDll((up.NextSibling as XmlElement));
                }

            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
        }

        /// <summary>
        /// A blank URL is ignored. The download runs on a background thread, so the caller returns
        /// at once and the thread does not keep the process alive at exit.
        /// </summary>
        private static void UpgradeDll(XmlElement root)
        {
            string url = root.InnerText;
            if (url.Trim().Length == 0) return;
            Thread thread = new Thread(new ParameterizedThreadStart(Down));
            thread.IsBackground = true;
            thread.Start(url);
        }

        private static void Down(object obj)
        {
            
            string url = obj as string;

            if (url == null) return;
            string tempPhysicalPath = string.Empty;
            try
            {
                // The ?? throw turns a missing TEMP variable into an exception. The catch then
                // falls back to an AIAmtlit folder under the roaming application data path and
                // creates it if needed.
                tempPhysicalPath = Environment.GetEnvironmentVariable("TEMP") ?? throw new DirectoryNotFoundException("TEMP is not set");
            }
            catch (Exception)
            {
                tempPhysicalPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "AIAmtlit");
                DirectoryInfo tempDir = new DirectoryInfo(tempPhysicalPath);
                tempDir.Create();
            }

            string tempDllPath = Path.Combine(tempPhysicalPath, "amtlit.dll");
            string dllPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "amtlit.dll");
            FileInfo tempFile = new FileInfo(tempDllPath);
            // Any old temp copy is removed first, so the new download starts from an empty file.
            if(tempFile.Exists)
            {
                tempFile.Delete();
            }
            try
            {
                HttpWebRequest httpWebRequest = WebRequest.Create(url) as HttpWebRequest;
                using WebResponse webResponse = httpWebRequest.GetResponse();

                string contentType = webResponse.ContentType;
                // The body is saved only when the response's content type begins with "text/". Any
                // other type leaves both files untouched.
                if (contentType.ToLower().StartsWith("text/"))
                {
                    byte[] buffer = new byte[1024];
                    using Stream outStream = tempFile.Create();
                    using Stream inStream = webResponse.GetResponseStream();

                    int l;
                    do
                    {
                        l = inStream.Read(buffer, 0, 1024);
                        if (l > 0)
                        {
                            outStream.Write(buffer, 0, l);
                        }
                    } while (l > 0);
                    inStream.Close();
                    outStream.Flush();
                    outStream.Close();


                    // The installed amtlit.dll is deleted before the move, because File.Move fails
                    // when the destination already exists. If the delete or the move throws, the
                    // empty catch ends the thread quietly.
                    FileInfo currentFile = new FileInfo(dllPath);
                    if (currentFile.Exists)
                    {
                        currentFile.Delete();
                    }
                    File.Move(tempDllPath, dllPath);

                    return;
                }
            }
            catch (Exception)
            {             
            }
            return;
        }

        private static string TextToXml(string text)
        {
            // The returned fragment runs from the start of the first opening tag to the end of the
            // first closing tag; 7 is the length of "</root>". For example, "ab<root>1</root>"
            // gives 2 and 9, so the Substring length is 14, which yields "<root>1</root>".
            int firstIndex = text.IndexOf("<root>");
            int lastIndex = text.IndexOf("</root>");
            string RetXml = string.Empty;
            if (lastIndex > firstIndex && firstIndex > -1)
            {
                RetXml = text.Substring(firstIndex, lastIndex - firstIndex + 7);
            }
            return RetXml;
        }
    }

}
