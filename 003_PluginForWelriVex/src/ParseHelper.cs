/*
 * Turns one search-results HTML page into a dictionary of fields for a single listed item, and
 * supplies fixed identity strings and a search URL for the plugin. A caller builds the query URL
 * with GetUrl, fetches the page itself, then passes the HTML and a zero-based item position to
 * Parser. Parser loads the page with HtmlAgilityPack, picks the item-line div at that position,
 * and reads the image, detail link, description, price and seller count through XPath paths
 * relative to that div. Price and seller count go through GetFirstNum so that only the first
 * number is kept. The class holds no state beyond its constants.
 */
using HtmlAgilityPack;
using System;
using System.Collections.Generic;

namespace PluginForWelriVex
{
    public class ParseHelper
    {
        #region privatemembers
        private const string VERSION  = "2.0";
        private const string SITENAME  = "Ebuy";
        private const string PRODUCTNAME = "Plugin_Ebuy";
        /// <summary>
        /// The version is fixed when the code is compiled into the name, so for example NAME reads
        /// "Ebuy (WelriVex PlugIn v2.0)".
        /// </summary>
        private const string NAME = "Ebuy (WelriVex PlugIn v" + VERSION + ")";
        private const string SEARCHURL = "http://www.ebuy.com/search/?q=";
        private const string HOST = "http://www.ebuy.com";
        private const string PLUGININFO = "http://www.plugin-forum.example/forum.html";
        private const string ChargingMode = "Free";
        #endregion
        #region publicmenbers
        public ParseHelper() { }

        /// <summary>
        /// This getter and the four after it return the constants above unchanged, so every
        /// instance reports the same values.
        /// </summary>
        public string GetChargingMode()
        {
            return ChargingMode;
        }

        public string GetPlugInInfo()
        {
            return PLUGININFO;
        }

        public string GetName()
        {
            return NAME;
        }

        public string GetSiteName()
        {
            return SITENAME;
        }

        public string GetProductName()
        {
            return PRODUCTNAME;
        }

        /// <summary>
        /// Returns an empty dictionary when the page has no item-line div or when index is past the
        /// last one. Otherwise each key ("ImgUrl", "DetailUrl", "Desription", "Price", "SellerNum")
        /// is added only if its node is found and reading it does not throw, so callers must treat
        /// every key as optional.
        /// </summary>
        public Dictionary<String, String> Parser(string htmlStr, int index)
        {
            Dictionary<String, String> resultDic = new Dictionary<string, string>();
            HtmlDocument doc = new HtmlDocument();
            doc.LoadHtml(htmlStr);
            HtmlNodeCollection nodeList = doc.DocumentNode.SelectNodes("//div[@class='item-line']");
            if (nodeList == null || nodeList.Count == 0)
            {
                return resultDic;
            }
            // counter advances only over element nodes, so index 0 selects the first matching div
            // and index 2 the third; a negative index never matches and yields an empty result.
            int counter = 0;
            HtmlNode ItemNode = null;
            foreach (HtmlNode node in nodeList)
            {
                if (node.NodeType != HtmlNodeType.Element)
                {
                    continue;
                }
                if (counter == index)
                {
                    ItemNode = node;
                    break;
                }
                counter++;
            }//foreach nodelist
            if (ItemNode == null)
            {
                return resultDic;
            }
            //image address: imgUrl
            HtmlNode imgNode = ItemNode.SelectSingleNode("div[@class='row']/div[@class='col-md-2']/a[1]/img");
            if (imgNode != null)
            {
                // A missing src attribute makes the indexer return null, and reading Value then
                // throws; the empty catch simply leaves ImgUrl out.
                try
                {
                    string ImgUrl = imgNode.Attributes["src"].Value;
                    resultDic.Add("ImgUrl", ImgUrl);
                }
                catch
                {
                }
            }
            System.Console.WriteLine(imgNode);


            //item detail address: detailUrl
            HtmlNode detailUrlNode = ItemNode.SelectSingleNode("div[@class='row']/div[@class='col-md-2']/a[1]");
            if (detailUrlNode != null)
            {
                try
                {
                    string detailUrl = detailUrlNode.Attributes["href"].Value;
                    // Relative links get HOST prefixed, so "/item/42" becomes HOST followed by
                    // "/item/42". Links starting with "www" are kept as they are, without a
                    // scheme.
                    if(!detailUrl.StartsWith("http://")&&!detailUrl.StartsWith("https://")&&!detailUrl.StartsWith("www"))
                    {
                        detailUrl = HOST+detailUrl;
                    }
                    resultDic.Add("DetailUrl", detailUrl);
                }
                catch
                {
                }
            }


            //item description info
            HtmlNode strdescNode = ItemNode.SelectSingleNode("div[@class='row']/div[@class='col-md-10']/div[@class='desc-line']");
            if (strdescNode != null)
            {
                try
                {
                    string Desription = strdescNode.InnerText;
                    resultDic.Add("Desription", Desription);
                }
                catch
                {
                }
            }
            //lowest price info
            HtmlNode minPriceNode = ItemNode.SelectSingleNode("div[@class='row']/div[@class='col-md-10']/div[@class='price-line']/span[@class='price']");
            if (minPriceNode != null)
            {
                try
                {
                    string Price = minPriceNode.InnerText;
                    // The span text is cut down to its first number, so "$1,299.00" is stored as
                    // "1299.00"; text with no digits is stored as an empty string.
                    resultDic.Add("Price", GetFirstNum(Price));
                }
                catch
                {
                }
            }

            //seller number info
        HtmlNode sellerNumNode = ItemNode.SelectSingleNode("div[@class='row']/div[@class='col-md-10']/div[@class='price-line']");
        if (sellerNumNode != null)
        {
            try
            {
                string tmpStr = sellerNumNode.InnerText;
                // The price-line text also holds the price, so the search starts at "at" to skip
                // the price digits. For example, "$12.50 at 7 store(s)." gives "at 7 " and then
                // "7". If "at" is missing, startIndex is -1 and Substring throws, so SellerNum is
                // left out.
                int startIndex = tmpStr.IndexOf("at");
                int finIndex = tmpStr.IndexOf("store(s).");
                string SellerNum = tmpStr.Substring(startIndex, finIndex - startIndex);
                resultDic.Add("SellerNum", GetFirstNum(SellerNum));
            }
            catch
            {
            }
        }
        return resultDic;
        }


        /// <summary>
        /// A null ProductName throws on Replace, because this call is not inside a try block.
        /// </summary>
        public string GetUrl(string ProductName)
        {
            // Spaces in the product name become underscores, and the name is then URL-encoded,
            // so "usb cable" gives "?q=usb_cable" and "AT&T" gives "?q=AT%26T".
            return SEARCHURL + Uri.EscapeDataString(ProductName.Replace(" ", "_"));
        }
#endregion

        #region privatefunction
        
        private string GetFirstNum(string str)
        {
            // The pattern takes an optional sign, then digits, then an optional dot and more
            // digits. Thousands separators are dropped first, so "$1,299.00" gives "1299.00", and
            // "$12.50" gives "12.50".
            string pattern = "([+-]?)\\d+[.]?\\d*";
            System.Text.RegularExpressions.MatchCollection matches = System.Text.RegularExpressions.Regex.Matches(str.Replace(",", ""), pattern, System.Text.RegularExpressions.RegexOptions.IgnorePatternWhitespace);
            if (matches.Count > 0)
            {
                // Only the first match counts, so "12 to 15" gives "12". A leading sign is kept,
                // so "-3" gives "-3".
                return matches[0].Value;
            }
            else
            {
                return "";
            }
    
        }
        #endregion
    }
}
