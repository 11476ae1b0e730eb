/*
 * Turns product-listing HTML into string dictionaries, and supplies fixed identity strings and a
 * search address. GetUrl builds a search address from a product name. Parser takes page HTML and a
 * zero-based result index, and reparses the whole document on every call. It walks from a fixed
 * container to the chosen entry and maps recognised class names to keys such as ImgUrl, Price and
 * DetailUrl. GetFirstNum reduces the review and price text to a plain number. The class has only
 * constant fields, so its methods share no changing state and can be called in any order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using HtmlAgilityPack;

namespace PluginForWelriVex
{
    public class ParseHelper
    {


        #region General P
        private const string VERSION = "1.0";

        private const string SITENAME = "Newegg";

        private const string NAME = "Newegg (WelriVex PlugIn v1.0)";

        private const string PRODUCTNAME = "Plugin_Newegg";

        /// <summary>
        /// GetUrl appends the escaped product name right after the trailing Description=, so the
        /// search term ends the address.
        /// </summary>
        private const string SEARCHURL = @"http://www.newegg.com/Product/ProductList.aspx?Submit=ENE&Description=";

        //eg: http://www.newegg.com/Product/ProductList.aspx?Submit=ENE&Description=ipad&N=-1&IsNodeId=1&bop=And&Page=1&PageSize=36&order=BESTMATCH

        private const string HOST = @"http://www.newegg.com";

        private const string PLUGININFO = "http://www.plugin-vendor.example/forum.html";

        private const string ChargingMode = "Free";
        #endregion


        #region interface P
        /// <summary>
        /// Nothing is set up here, since every member works from the constants above or its own
        /// arguments.
        /// </summary>
        public ParseHelper()
        {


        }

        /// <summary>
        /// This and the following getters each return one constant unchanged, so their results
        /// change only by editing those constants.
        /// </summary>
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

        public string GetChargingMode()
        {

            return ChargingMode;

        }


        /// <summary>
        /// Returns only the keys it could extract, so any of ImgUrl, ReviewsNum, ReviewsUrl,
        /// DetailUrl, Desription and Price may be absent. Each extraction sits in its own catch-all
        /// block, so a malformed part drops only its key and never stops the rest.
        /// </summary>
        public Dictionary<string, string> Parser(string htmlStr, int index)
        {

            Dictionary<string, string> dic = new Dictionary<string, string>();
            HtmlDocument doc = new HtmlDocument();
            doc.LoadHtml(htmlStr);

            // Reaches the first div child of the element whose id is bcaProductCell. If the page
            // has no such element, the call returns an empty dictionary.
            HtmlNode ParentNode = doc.DocumentNode.SelectSingleNode("//*[@id='bcaProductCell']/div[1]");
            if (ParentNode == null)
            {
                return dic;
            }

            HtmlNodeCollection ParentNodeChildren = ParentNode.ChildNodes;

            // Only element children are counted, so whitespace text nodes between entries do not
            // shift positions. For children text, div, text, div, an index of 1 selects the second
            // div.
            int m = 0;

            //遍历具体节点
            HtmlNode snode = null;
            foreach (HtmlNode cNode in ParentNodeChildren)
            {
                if (cNode.NodeType == HtmlNodeType.Element)
                {
                    // 相等
                    if (m == index)
                    {
                        snode = cNode;
                        break;
                    }
                    m++;
                }
            }
            // An index that is negative or past the last entry leaves snode null, which gives an
            // empty dictionary.
            if (snode == null) return dic;

            //遍历 snode
            HtmlNodeCollection Children = snode.ChildNodes;

            foreach (HtmlNode cNode in Children)
            {
                if (cNode.NodeType == HtmlNodeType.Element)
                {
                    HtmlAttribute att = cNode.Attributes["class"];
                    if (att != null)
                    {
                        String HtmlClass = att.Value.Trim();
                        // The match is on the whole trimmed class value, so an element whose class
                        // lists more than one name falls through every case.
                        switch (HtmlClass)
                        {
                            case "itemGraphics":
                                HtmlNodeCollection Children2 = cNode.ChildNodes;

                                foreach (HtmlNode cNode2 in Children2)
                                {


                                    if (cNode2.NodeType == HtmlNodeType.Element)
                                    {

                                        HtmlAttribute att2 = cNode2.Attributes["class"];
                                        if (att2 != null)
                                        {
                                            String HtmlClass2 = att2.Value.Trim();
                                            switch (HtmlClass2)
                                            {
                                                case "itemImage":
                                                    try
                                                    {
                                                        string imageUrl = string.Empty;

                                                        // If the entry has no img child, imgTag is null and
                                                        // the catch below drops ImgUrl.
                                                        HtmlNode imgTag = cNode2.SelectSingleNode("img[1]");

                                                        HtmlAttribute styleAttribute = imgTag.Attributes["style"];
                                                        if (styleAttribute != null && styleAttribute.Value.Contains("url("))
                                                        {
                                                            string styleTmp = styleAttribute.Value;

                                                            // The +4 skips the four characters of "url(". For
                                                            // "url(a.jpg)", pos_left is 4 and ")" is found at 9,
                                                            // so pos_right is 8 and the length is 8-4+1 = 5. If
                                                            // no ")" follows, pos_right becomes -2, the length
                                                            // is negative, Substring throws, and no ImgUrl is
                                                            // added.
                                                            int pos_left = styleTmp.IndexOf("url(") + 4;
                                                            int pos_right = styleTmp.IndexOf(")", pos_left) - 1;
                                                            // For "background:url(a.jpg)" and "url('a.jpg')"
                                                            // this takes "a.jpg"; quotes around the address
                                                            // are dropped.
                                                            imageUrl = styleTmp.Substring(pos_left, (pos_right - pos_left + 1)).Trim('\'', '"');

                                                        }
                                                        // Falls back to the src attribute when the style
                                                        // attribute is absent or yields only blanks. A
                                                        // missing src makes srcAttribute null, so the access
                                                        // throws and the catch skips ImgUrl.
                                                        if (imageUrl.Trim() == "")
                                                        {
                                                            HtmlAttribute srcAttribute = imgTag.Attributes["src"];
                                                            imageUrl = srcAttribute.Value;

                                                        }
                                                        // Dictionary.Add throws on a key that is already
                                                        // present, so if a second itemImage appears, the
                                                        // catch keeps the first address.
                                                        dic.Add("ImgUrl", imageUrl);

                                                        Console.WriteLine("imageUrl:" + imageUrl);
                                                    }
                                                    catch
                                                    {


                                                    }



                                                    break;
                                                case "itemRating":
                                                    try
                                                    {
                                                        // For rating text such as "(57)", GetFirstNum yields
                                                        // "57".
                                                        string ReviewsNum = cNode2.InnerText;
                                                        string ReviewsNum2 = GetFirstNum(ReviewsNum);

                                                        dic.Add("ReviewsNum", GetFirstNum(ReviewsNum2));
                                                    }
                                                    catch
                                                    { }
                                                    try
                                                    {
                                                        // The link is read from the rating element itself,
                                                        // not from a child anchor.
                                                        HtmlAttribute aHref = cNode2.Attributes["href"];
                                                        if (aHref != null)
                                                        {

                                                            dic.Add("ReviewsUrl", aHref.Value);

                                                        }
                                                    }
                                                    catch
                                                    { }

                                                    break;

                                            }



                                        }
                                    }

                                }


                                break;
                            case "itemText":
                                HtmlNodeCollection Children3 = cNode.ChildNodes;

                                foreach (HtmlNode cNode3 in Children3)
                                {


                                    if (cNode3.NodeType == HtmlNodeType.Element)
                                    {

                                        HtmlAttribute att3 = cNode3.Attributes["class"];
                                        if (att3 != null)
                                        {
                                            String HtmlClass2 = att3.Value.Trim();
                                            switch (HtmlClass2)
                                            {
                                                // DetailUrl
                                                case "wrapper":
                                                    try
                                                    {


                                                        //找到子a 节点

                                                        HtmlNode aTag_Title = cNode3.SelectSingleNode("a[1]");

                                                        if (aTag_Title != null)
                                                        {
                                                            // An anchor without href makes the indexer return
                                                            // null, so .Value throws, the catch runs, and
                                                            // DetailUrl is left out.
                                                            String sUrl = aTag_Title.Attributes["href"].Value;

                                                            dic.Add("DetailUrl", sUrl);
                                                        }
                                                    }
                                                    catch
                                                    {

                                                    }
                                                    break;

                                                // Desription
                                                case "featureList":
                                                    try
                                                    { string Desription = cNode3.InnerText;

                                                    // Only tab characters are removed; newlines and
                                                    // spaces in the feature text are kept. The key is
                                                    // spelled Desription, and readers must use that
                                                    // spelling.
                                                    dic.Add("Desription", Desription.Replace("\t", ""));
                                                    }
                                                    catch
                                                    {

                                                    }
                                                    break;

                                            }



                                        }
                                    }

                                }


                                break;

                            case "itemAction":
                                //*[@id="bcaProductCell"]/div[2]/div[5]
                                HtmlNodeCollection Children4 = cNode.ChildNodes;

                                foreach (HtmlNode cNode4 in Children4)
                                {
                                    if (cNode4.NodeType == HtmlNodeType.Element)
                                    {
                                        //*[@id="bcaProductCell"]/div[2]/div[5]/dl/dd[3]
                                        HtmlAttribute att4 = cNode4.Attributes["class"];
                                        if (att4 != null)
                                        {
                                            String HtmlClass4 = att4.Value.Trim();
                                            // Contains accepts extra class names around "price
                                            // price-product-cells", but these two names must
                                            // appear together in this order.
                                            if (HtmlClass4.Trim().Contains("price price-product-cells"))
                                            {
                                                try
                                                {
                                                    HtmlNodeCollection Children5 = cNode4.ChildNodes;

                                                    foreach (HtmlNode cNode5 in Children5)
                                                    {
                                                        // A failure on one child is caught here, so later
                                                        // children are still checked for price-current.
                                                        try
                                                        {
                                                            if (cNode5.NodeType == HtmlNodeType.Element)
                                                            {
                                                                //*[@id="bcaProductCell"]/div[2]/div[5]/dl/dd[3]
                                                                HtmlAttribute att5 = cNode5.Attributes["class"];
                                                                if (att5 == null) continue;
                                                                String HtmlClass5 = att5.Value;
                                                                if (HtmlClass5.Trim() == "price-current")
                                                                {
                                                                    // For "$1,299.99" this gives "1299.99" and "$89.99"
                                                                    // gives "89.99".
                                                                    dic.Add("Price", GetFirstNum(cNode5.InnerText));
                                                                }

                                                            }
                                                        }
                                                        catch
                                                        {

                                                        }
                                                    }
                                                }
                                                catch
                                                {

                                                }
                                            }
                                        }
                                    }

                                }


                                break;
                        }

                    }

                }

            }


            return dic;

        }

        /// <summary>
        /// The product name is URL-encoded, so spaces become %20 and characters such as &amp; or #
        /// cannot split or cut the query.
        /// </summary>
        public string GetUrl(string ProductName)
        {



            // For "usb hub", the result is the search address followed by "usb%20hub".
            string Url = SEARCHURL + Uri.EscapeDataString(ProductName);
            return Url.Replace(" ", "%20");

        }

        /// <summary>
        /// Returns the first signed integer or decimal in str, thousands separators dropped, or an
        /// empty string when none; a null str makes Replace throw.
        /// </summary>
        private string GetFirstNum(string str)
        {

            // Matches an optional sign, one or more digits, an optional point, then any further
            // digits. "4.5 stars" gives "4.5", "-12.50abc" gives "-12.50", and ".5" gives "5"
            // because the digits must come before the point.
            string RegStr = "([+-]?)\\d+[.]?\\d*";
            // Commas are removed before matching, so "1,234" reads as the single number 1234
            // rather than stopping at 1.
            MatchCollection mc = Regex.Matches(str.Replace(",", ""), RegStr, RegexOptions.IgnorePatternWhitespace);
            if (mc.Count > 0)
                return mc[0].Value;
            else
                return "";

        }


        #endregion


    }
}
