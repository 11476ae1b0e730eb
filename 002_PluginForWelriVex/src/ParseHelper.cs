/*
 * Pulls the fields of one search-result entry out of a results page's HTML into a string
 * dictionary, and builds the search link for a product name. Parser loads the HTML with
 * HtmlAgilityPack, finds the block for the given result index and walks its direct element
 * children. It picks each child's handling by its trimmed class value and stores image link,
 * detail link, price, review link, review count and seller count under fixed keys. GetFirstNum
 * turns the text of prices and counts into bare numbers. The other methods return fixed plugin
 * details, and no state is shared between calls.
 */
using System;
using System.Collections.Generic;
using HtmlAgilityPack;
using System.Text.RegularExpressions;

namespace PluginForWelriVex
{
    public class ParseHelper
    {
        private const string VERSION = "2.0";
        private const string SITENAME = "Amazon";
        private const string PRODUCTNAME = "Plugin_Amazon";
        private const string NAME = "Amazon (WelriVex PlugIn v2.0)";
        /// <summary>
        /// Ends with the open keyword parameter, so GetUrl only has to append the encoded product
        /// name.
        /// </summary>
        private const string SEARCHURL = "http://www.amazon.com/s/ref=nb_sb_noss_1?url=search-alias%3Daps&field-keywords=";
        private const string HOST = "http://www.amazon.com";
        private const string PLUGININFO = "http://www.pluginvendor.example/forum.html";
        /// <summary>
        /// Returned as-is by GetChargingMode.
        /// </summary>
        private const string ChargingMode = "Free";

        public ParseHelper()
        {
        }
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
        /// Returns only the keys it could fill, out of ImgUrl, DetailUrl, Price, ReviewsUrl,
        /// ReviewsNum and SellerNum, each value as text. Every Add sits inside a try with an empty
        /// catch, so a second value for a key that is already present is dropped and the first one
        /// in document order wins. For example, a price under an rsltL child beats a later newPrice
        /// block.
        /// </summary>
        public Dictionary<string, string> Parser(string htmlStr, int index)
        {
            Dictionary<string, string> dictionary = new Dictionary<string, string>();
            HtmlAgilityPack.HtmlDocument doc = new HtmlAgilityPack.HtmlDocument();
            doc.LoadHtml(htmlStr);
            //// 截取完整数据段
            HtmlNode resultNode = doc.DocumentNode.SelectSingleNode("//div[@id='result_" + index + "']");
            if (resultNode == null)
            {
                // With no matching block, the caller gets an empty dictionary rather than null.
                return dictionary;
            }
            HtmlNodeCollection childNode = resultNode.ChildNodes;
            // Only direct children are examined here; deeper structure is reached through the
            // explicit sub-paths and the nested loops of the data case.
            foreach (HtmlNode node in childNode)
            {
                if (node.NodeType == HtmlNodeType.Element)
                {
                    // 处理node
                    // 图片段
                    HtmlAttribute attr = node.Attributes["class"];
                    if (attr != null)
                    {
                        // Matching is on the whole trimmed class string, so a child with an extra
                        // class, such as "image big", falls to the default case and is ignored.
                        string classAttributes = attr.Value.Trim();
                        // Prints one line to the console for every element child that has a class
                        // attribute.
                        Console.WriteLine("classAttributes=" + classAttributes);
                        // Every case but the rsltL group ends with continue, which moves on to the
                        // next child. Only that group's break falls out of the switch into the
                        // seller-count lookup below.
                        switch (classAttributes)
                        {
                            case "image":
                            case "image imageContainer":
                                try
                                {
                                    // Relative path: the first img inside the child's first
                                    // anchor. If either is missing, the null access throws, the
                                    // catch swallows it and ImgUrl is left out.
                                    HtmlNode imgNode = node.SelectSingleNode("a[1]/img[1]");
                                    string imgURL = imgNode.Attributes["src"].Value;
                                    dictionary.Add("ImgUrl", imgURL);
                                }
                                catch { }
                                continue;
                            case "newaps":
                                try
                                {
                                    HtmlNode aURLNode = node.SelectSingleNode("a[1]");
                                    string url = aURLNode.Attributes["href"].Value;
                                    dictionary.Add("DetailUrl", url);
                                }
                                catch { }
                                continue;
                            case "rsltL":
                            case "rsltL\n":
                            case "rsltGridList grey":
                                try
                                {
                                    // Tries the newp list item's anchor span first, then the same
                                    // span wrapped in a div. If both miss, lNode is null,
                                    // InnerText throws and no Price is stored.
                                    HtmlNode lNode = node.SelectSingleNode("li[@class='newp']/a[1]/span[1]");
                                    if (lNode == null)
                                    {
                                        lNode = node.SelectSingleNode("li[@class='newp']/div[1]/a[1]/span[1]");
                                    }
                                    // A text such as "$1,299.99" is stored as "1299.99".
                                    dictionary.Add("Price", GetFirstNum(lNode.InnerText));
                                }
                                catch { }
                                // Leaving the switch here runs the seller lookup below on this
                                // same node.
                                break;
                            case "rsltR dkGrey":// 有属性的
                                // Selected outside the try blocks, so a missing anchor gives null
                                // here and makes each of the two reads below throw and be skipped
                                // on its own. Both keys come from this one anchor: the link from
                                // its href and the count from its text.
                                HtmlNode reviewsNode = node.SelectSingleNode("li[1]/span[2]/a[1]");
                                try
                                {
                                    string reviewUrl = reviewsNode.Attributes["href"].Value;
                                    dictionary.Add("ReviewsUrl", reviewUrl);
                                }
                                catch { }
                                try
                                {
                                    string strEvaluationCount = reviewsNode.InnerText;
                                    dictionary.Add("ReviewsNum", GetFirstNum(strEvaluationCount));
                                }
                                catch { }
                                continue;
                            case "data":
                                // Looks one level into the data child. Only newPrice and
                                // starsAndPrime children are read, each by scanning its own
                                // element children.
                                HtmlNodeCollection dataNodeCollection = node.ChildNodes;
                                foreach (HtmlNode dataNode in dataNodeCollection)
                                {
                                    if (dataNode.NodeType == HtmlNodeType.Element)
                                    {
                                        HtmlAttribute dataAttributes = dataNode.Attributes["class"];
                                        if (dataAttributes != null)
                                        {
                                            switch (dataAttributes.Value.Trim())
                                            {
                                                case "newPrice":
                                                    HtmlNodeCollection priceNodeCollection = dataNode.ChildNodes;
                                                    foreach (HtmlNode priceNode in priceNodeCollection)
                                                    {
                                                        if (priceNode.NodeType == HtmlNodeType.Element)
                                                        {
                                                            HtmlAttribute priceAttributes = priceNode.Attributes["class"];
                                                            if (priceAttributes != null)
                                                            {
                                                                switch (priceAttributes.Value.Trim())
                                                                {
                                                                    // Only an element whose class is exactly "price
                                                                    // addon" yields a price; other price spans in the
                                                                    // block are skipped.
                                                                    case "price addon":
                                                                        try
                                                                        {
                                                                            string price = priceNode.InnerText;
                                                                            dictionary.Add("Price", GetFirstNum(price));
                                                                        }
                                                                        catch { }
                                                                        break;
                                                                }
                                                            }
                                                        }
                                                    }
                                                    break;
                                                case "starsAndPrime":
                                                    HtmlNodeCollection evaluationNumNodeCollection = dataNode.ChildNodes;
                                                    foreach (HtmlNode evaluationNumNode in evaluationNumNodeCollection)
                                                    {
                                                        if (evaluationNumNode.NodeType == HtmlNodeType.Element)
                                                        {
                                                            HtmlAttribute evaluationNumAttributes = evaluationNumNode.Attributes["class"];
                                                            if (evaluationNumAttributes != null)
                                                            {
                                                                switch (evaluationNumAttributes.Value.Trim())
                                                                {
                                                                    case "reviewsCount":
                                                                        {
                                                                            // Same pair as the rsltR case: count from the anchor
                                                                            // text, link from its href. Each is guarded
                                                                            // separately, so one can be stored without the
                                                                            // other.
                                                                            HtmlNode evaluationNumANode = evaluationNumNode.SelectSingleNode("a[1]");
                                                                            try
                                                                            {
                                                                                string str = evaluationNumANode.InnerText;
                                                                                dictionary.Add("ReviewsNum", GetFirstNum(str));
                                                                            }
                                                                            catch { }
                                                                            try
                                                                            {
                                                                                string str = evaluationNumANode.Attributes["href"].Value;
                                                                                dictionary.Add("ReviewsUrl", str);
                                                                            }
                                                                            catch { }
                                                                        }
                                                                        break;
                                                                }
                                                            }
                                                        }
                                                    }
                                                    break;
                                            }
                                        }
                                    }
                                }
                                continue;
                            default:
                                // Children with unrecognised classes contribute nothing and are
                                // not searched further.
                                continue;
                        }
                        // 卖主数量
                        try
                        {
                            // Looks at the first anchor of the child's fourth list item. If either
                            // step is missing, sNode is null, ChildNodes throws and the outer
                            // catch drops SellerNum silently.
                            HtmlNode sNode = node.SelectSingleNode("li[4]/a[1]");
                            HtmlNodeCollection sellerNodeCollection = sNode.ChildNodes;
                            foreach (HtmlNode sellerNode in sellerNodeCollection)
                            {
                                if (sellerNode.NodeType == HtmlNodeType.Element)
                                {
                                    try
                                    {
                                        HtmlAttribute sellerAttributes = sellerNode.Attributes["class"];
                                        // Elements without a class cannot be the seller count and
                                        // are skipped.
                                        if (sellerAttributes == null)
                                        {
                                            continue;
                                        }
                                        if (sellerAttributes.Value.Trim() == "grey")
                                        {
                                            // A second grey element makes this Add throw for the
                                            // duplicate key; the inner catch prints the message
                                            // and keeps the first count.
                                            dictionary.Add("SellerNum", GetFirstNum(sellerNode.InnerText));
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        // Unlike the other catches, this one reports the failure
                                        // on the console before moving to the next element.
                                        Console.WriteLine(e.Message);
                                    }
                                }
                            }
                        }
                        catch { }
                    }
                }
            }
            return dictionary;
        }

        /// <summary>
        /// Builds the search link by appending the URL-encoded product name to the query. Spaces
        /// become '+', for example "usb cable" gives "...field-keywords=usb+cable", and "AT&T" gives
        /// "AT%26T".
        /// </summary>
        public string GetUrl(string ProductName)
        {
            return (SEARCHURL + System.Web.HttpUtility.UrlEncode(ProductName)).Replace(" ", "+");
        }

        /// <summary>
        /// Returns the first number found in str as text, or "" when there is none. For example,
        /// "$12.99" gives "12.99", and "-3 left" gives "-3". Thousands separators are dropped first,
        /// so "$1,299.99" gives "1299.99"; any other character ends the number. A null str throws,
        /// which callers here catch.
        /// </summary>
        private string GetFirstNum(string str)
        {
            // Optional sign, at least one digit, an optional dot, then any further digits. So
            // "Only 5. left" gives "5." with the dot kept, and ".5" gives "5" because a digit must
            // come first. The pattern has no spaces or '#', so IgnorePatternWhitespace changes
            // nothing.
            string ss = @"([+-]?)\d+[.]?\d*";
            MatchCollection mc = Regex.Matches(str.Replace(",", ""), ss, RegexOptions.IgnorePatternWhitespace);
            if (mc.Count > 0)
            {
                // Only the first match counts, so "3 of 5 stars" gives "3".
                return mc[0].Value;
            }
            // Callers store this empty string as the value rather than leaving the key out.
            return "";
        }

    }
}
