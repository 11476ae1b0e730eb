/*
 * Exposes fixed plugin metadata, builds a shopping search address and extracts one result's fields
 * from a returned HTML page. GetUrl appends the URL-encoded product name to the search prefix.
 * Parser loads the page with HtmlAgilityPack, picks one result item by index and walks the
 * children of that item's first child, branching on each child's class to fill keys such as
 * DetailUrl, ImgUrl, Price, SellerNum, ReviewsUrl and ReviewsNum. It also builds a description
 * string. The only state the methods share is the constants, so calls can come in any order.
 */
using System;
using System.Collections.Generic;
using HtmlAgilityPack;
using System.Web;
using System.Text.RegularExpressions;
namespace PluginForWelriVex
{
    /// <summary>
    /// This class exposes fixed plugin metadata, builds the search address and parses the shopping
    /// result at a given index of a returned page.
    /// </summary>
    public class ParseHelper
    {
        //修改以下属性包括：SITENAME;PRODUCTNAME;NAME;SEARCHURL;HOST;PLUGINSINFO;
        private const string VERSION = "1.0"; //插件版本
        private const string SITENAME = "GoogleShopping";//一级品牌
        private const string PRODUCTNAME = "Plugin_GoogleShopping_US";//二级品牌
        private const string NAME = "GoogleShopping_US (WelriVex PlugIn v1.0)";//插件名称
        /// <summary>
        /// The prefix ends with the query key, so GetUrl only has to append the encoded search
        /// term.
        /// </summary>
        private const string SEARCHURL = "https://www.google.com/search?tbm=shop&hl=en&q=";//搜索路径
        /// <summary>
        /// Prepended by Parser to any link value that starts with neither "http" nor "www", so
        /// "/shopping/product/1" becomes this host followed by that path.
        /// </summary>
        private const string HOST = "http://www.google.com.hk";//站点路径
        private const string PLUGININFO = "http://www.welrivexs.example/forum.html";//插件信息
        private const string ChargingMode = "Free";//插件收费情况显示。“免费”“请诚信注册”“独享”

        /// <summary>
        /// 收费情况显示方法
        /// </summary>
        /// <returns>收费情况</returns>
        public string GetChargingMode()
        {
            return ChargingMode;
        }

        public string GetPlugInInfo()
        {
            return PLUGININFO;
        }
        /**
   * 获取插件名称
   */
        public string GetName()
        {
            return NAME;
        }
        /**
   * 获取站点名称
   */
        public string GetSiteName()
        {
            return SITENAME;
        }
        /**
   * 获取店铺名称
   */
        public string GetProductName()
        {
            return PRODUCTNAME;
        }

        /**
 * html 原始代码字符串
 * 须返回Dictionary
 */
        public Dictionary<string, string> Parser(string htmlStr, int index)
        {
            // Collects the text of "psst" and "psae-s f" nodes in document order with no
            // separator, and is stored once the scan ends.
            string desc = string.Empty;
            // Keys are added with Add, so a repeated class in one item makes Add throw; the
            // surrounding empty catch swallows that, and the first value stays.
            Dictionary<string, string> dictionary = new Dictionary<string, string>();
            HtmlDocument html = new HtmlDocument();
            html.LoadHtml(htmlStr);


            // Any exception that no inner try catches, such as a null FirstChild at the next
            // steps, ends the scan here and returns whatever keys were already added, without the
            // description key.
            try
            {
                // The zero-based index picks the result item under the element with id "rso"; if
                // it is absent, an empty dictionary is returned.
                HtmlNode node = html.DocumentNode.SelectSingleNode("//*[@id=\"rso\"]/li[" + (index + 1) + "]");
                if (node == null)
                {
                    return dictionary;
                }
                HtmlNodeCollection nodes = node.FirstChild.ChildNodes;
                foreach (HtmlNode item in nodes)
                {
                    // Text nodes and elements without a class yield null here and are skipped.
                    HtmlAttribute attribute = item.Attributes["class"];
                    if (attribute != null)
                    {
                        string value = attribute.Value.Trim();
                        // The whole trimmed class value must match a case exactly, so an element
                        // carrying extra classes falls to default.
                        switch (value)
                        {
                            //商品图片
                            case "psliimg":
                                try
                                {
                                    HtmlAttribute attribute2 = item.Attributes["href"];
                                    string DetailUrl = attribute2.Value.Trim();
                                    if ((!DetailUrl.StartsWith("http")) && (!DetailUrl.StartsWith("www")))
                                    {
                                        DetailUrl = HOST + DetailUrl;
                                    }
                                    dictionary.Add("DetailUrl", DetailUrl );
                                }
                                catch
                                { }
                                // This is a separate try, so a missing image cannot remove the
                                // DetailUrl already added; if the link's first child has no src,
                                // reading Value throws and ImgUrl is simply absent.
                                try
                                {
                                    HtmlNode node2 = item.FirstChild;
                                    string ImgUrl = node2.Attributes["src"].Value;
                                    if ((!ImgUrl.StartsWith("http")) && (!ImgUrl.StartsWith("www")))
                                    {
                                        ImgUrl = HOST + ImgUrl;
                                    }
                                    dictionary.Add("ImgUrl", ImgUrl);
                                }
                                catch
                                { }
                                break;
                            //价格
                            case "pslipricecol":
                                try
                                {
                                    // The price is read from the first grandchild; for text such
                                    // as "$1,299.99", GetFirstNum gives "1299.99", and text
                                    // without digits stores an empty string.
                                    HtmlNode node2 = item.FirstChild.FirstChild;
                                    string price = node2.InnerText;
                                    dictionary.Add("Price", GetFirstNum(price));
                                }
                                catch
                                { }
                                //产品店名
                                try
                                {
                                    // The seller count comes from the sibling after the price
                                    // column's first child, keeping only the first number, so
                                    // "from 12 stores" gives "12".
                                    HtmlNode node3 = item.FirstChild.NextSibling;
                                    string Seller = node3.InnerText;

                                    dictionary.Add("SellerNum", GetFirstNum(Seller));
                                }
                                catch { }
                                break;
                            //产品信息
                            case "pslimain":
                                
                               HtmlNodeCollection titles = item.ChildNodes;
                               foreach (HtmlNode it in titles)
                               {
                                   HtmlAttribute att = it.Attributes["class"];
                                   if (att != null)
                                   {
                                       string classvalue = att.Value.Trim();
                                       switch (classvalue)
                                       {
                                        // The title text is appended directly after any earlier
                                        // description text.
                                        case "psst":
                                               {
                                                   desc += it.InnerText;
                                               }
                                               break;
                                           case "psae-s f":
                                               {
                                                   // InnerText is not entity-decoded, so the literal
                                                   // "&nbsp;" text is removed here.
                                                   desc += it.InnerText.Replace("&nbsp;", "");
                                               }break;
                                        case "psanno":
                                               {
                                                   // No try guards this step, so a "psanno" node with
                                                   // no child ends the whole parse through the outer
                                                   // catch.
                                                   HtmlNodeCollection revs = it.FirstChild.ChildNodes;
                                                   foreach (HtmlNode it2 in revs)
                                                   {
                                                       // Only element nodes are checked; whitespace text
                                                       // between the links is ignored.
                                                       if (it2.NodeType == HtmlNodeType.Element)
                                                       { 
                                                       HtmlAttribute v = it2.Attributes["class"];
                                                       if (v != null)
                                                       {
                                                           // Unlike the outer levels, this class value is not
                                                           // trimmed, so only an exact "fl" matches.
                                                           string classvaule = v.Value; 
                                                           switch (classvaule)
                                                           {
                                                               case "fl":
                                                                   {
                                                                       try
                                                                       {
                                                                          
                                                                           // The same prefix rule as DetailUrl applies, so a
                                                                           // relative review link gets the host prepended.
                                                                           string ReviewsUrl = it2.Attributes["href"].Value;
                                                                           if ((!ReviewsUrl.StartsWith("http")) && (!ReviewsUrl.StartsWith("www")))
                                                                           {
                                                                               ReviewsUrl =HOST + ReviewsUrl;
                                                                           }
                                                                           dictionary.Add("ReviewsUrl", ReviewsUrl);
                                                                       }
                                                                       catch (Exception)
                                                                       {
                                                                           
                                                                           
                                                                       }
                                                                       try
                                                                       {
                                                                           // The review count keeps only the first number, so
                                                                           // "1,024 reviews" gives "1024".
                                                                           string RevNum = it2.InnerText;

                                                                           dictionary.Add("ReviewsNum", GetFirstNum(RevNum));
                                                                       }
                                                                       catch (Exception)
                                                                       {
                                                                           
                                                                       }
                                                                       // This leaves only the inner switch, so scanning
                                                                       // goes on; a second "fl" link tries to add both keys
                                                                       // again, and the swallowed duplicate-key exception
                                                                       // keeps the first values.
                                                                       break;
                                                                   }
                                                           }
                                                       }
                                                       }
                                                   } break;
                                               }
                                       }
                                   }
                               }break;
                            // This moves on to the next child, the same as break here, because
                            // nothing follows the switch inside the loop.
                            default:
                                continue;

                        }
                    }
                }
                // This key is reached only when the scan finishes without an uncaught exception;
                // its value is an empty string when the item has no description nodes.
                dictionary.Add("Desription", desc);
            }
            catch
            {
            }
            return dictionary;
        }


        /// <summary>
        /// UrlEncode turns spaces into "+" and reserved characters into percent codes, so "red
        /// shoes &amp; socks" becomes "red+shoes+%26+socks" after the prefix; a null name leaves
        /// only the prefix.
        /// </summary>
        public string GetUrl(string ProductName)
        {
            return (SEARCHURL + HttpUtility.UrlEncode(ProductName)).Replace(" ", "+");
        }

        private string GetFirstNum(string str)
        {
            // The pattern matches an optional sign, then digits, an optional dot and more digits.
            // For example, "-3.50 off" gives "-3.50". Thousands separators are dropped first, so
            // "$1,299.99" gives "1299.99".
            String reg = "([+-]?)\\d+[.]?\\d*";
            // Because the dot and the trailing digits are separate optional parts, "12. items"
            // yields "12." including the dot, and a sign is kept only when it sits right before
            // the digits.
            MatchCollection mc = Regex.Matches(str.Replace(",", ""), reg, RegexOptions.IgnorePatternWhitespace);
            if (mc.Count > 0)
            {
                // Only the first match counts, so "3 of 5" gives "3"; with no digits at all the
                // result is an empty string, not null.
                return mc[0].Value;
            }
            return "";
        }
    }
}
