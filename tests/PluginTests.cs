/*
 * Checks the four shopping plug-ins against saved pages. Each test builds one plug-in's
 * ParseHelper, checks the first two results field by field and expects an empty dictionary at
 * index 2. It also checks how GetUrl puts the search text into the query. The extern aliases let
 * all four assemblies, which share the type name PluginForWelriVex.ParseHelper, be referenced in
 * one project.
 */
extern alias Amazon;
extern alias Ebuy;
extern alias GoogleShopping;
extern alias Newegg;
using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Each plug-in parses the example's page in its own layout: two results, the first over 1,000.
    /// </summary>
    public class PluginTests
    {
        /// <summary>
        /// Pages are read from a pages folder beside the test binaries, named after the plug-in in
        /// lower case.
        /// </summary>
        private static string Page(string name) => File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "pages", name + ".html"));

        /// <summary>
        /// Only the fields common to every layout are checked here. reviews is optional because the
        /// Ebuy results are checked without it, and null skips that check.
        /// </summary>
        private static void AssertResult(Dictionary<string, string> fields, string img, string detail, string price, string reviews = null)
        {
            Assert.Equal(img, fields["ImgUrl"]);
            Assert.Equal(detail, fields["DetailUrl"]);
            Assert.Equal(price, fields["Price"]);
            if (reviews != null) Assert.Equal(reviews, fields["ReviewsNum"]);
        }

        [Fact]
        public void AmazonParsesEachResult()
        {
            string page = Page("amazon");
            var plugin = new Amazon::PluginForWelriVex.ParseHelper();

            var first = plugin.Parser(page, 0);
            AssertResult(first, "/i0.jpg", "/d0", "1299.99", "1234");
            Assert.Equal("/r0", first["ReviewsUrl"]);
            Assert.Equal("10", first["SellerNum"]);
            AssertResult(plugin.Parser(page, 1), "/i1.jpg", "/d1", "5.49", "87");
            Assert.Empty(plugin.Parser(page, 2));
            Assert.EndsWith("field-keywords=usb+cable", plugin.GetUrl("usb cable"));
        }

        [Fact]
        public void EbuyParsesEachResult()
        {
            string page = Page("ebuy");
            var plugin = new Ebuy::PluginForWelriVex.ParseHelper();

            var first = plugin.Parser(page, 0);
            // Ebuy gives absolute detail links, while Amazon and Newegg keep relative ones.
            AssertResult(first, "i0.jpg", "http://www.ebuy.com/p/0", "1299.00");
            // The key is spelled Desription in each plug-in's output that has it.
            Assert.Equal("Cable 0", first["Desription"]);
            Assert.Equal("70", first["SellerNum"]);
            AssertResult(plugin.Parser(page, 1), "i1.jpg", "http://www.ebuy.com/p/1", "12.50");
            Assert.Empty(plugin.Parser(page, 2));
            // Ebuy joins the words with an underscore instead of encoding the space.
            Assert.Equal("http://www.ebuy.com/search/?q=usb_cable", plugin.GetUrl("usb cable"));
        }

        [Fact]
        public void GoogleShoppingParsesTheResultAtEachIndex()
        {
            string page = Page("googleshopping");
            var plugin = new GoogleShopping::PluginForWelriVex.ParseHelper();

            var first = plugin.Parser(page, 0);
            AssertResult(first, "http://www.google.com.hk/i0.jpg", "http://www.google.com.hk/d0", "1299.99", "1234");
            Assert.Equal("10", first["SellerNum"]);
            Assert.Equal("http://www.google.com.hk/r0", first["ReviewsUrl"]);
            Assert.Equal("Cable 0", first["Desription"]);
            AssertResult(plugin.Parser(page, 1), "http://www.google.com.hk/i1.jpg", "http://www.google.com.hk/d1", "24.99", "87");
            Assert.Empty(plugin.Parser(page, 2));
            Assert.EndsWith("&q=usb+cable", plugin.GetUrl("usb cable"));
            // A '&' in the search text is escaped as %26 so it cannot start a new query parameter,
            // and spaces become '+'.
            Assert.EndsWith("&q=AT%26T+cable", plugin.GetUrl("AT&T cable"));
        }

        [Fact]
        public void NeweggParsesEachResult()
        {
            string page = Page("newegg");
            var plugin = new Newegg::PluginForWelriVex.ParseHelper();

            var first = plugin.Parser(page, 0);
            AssertResult(first, "i0.jpg", "/d0", "1299.99", "1234");
            Assert.Equal("/r0", first["ReviewsUrl"]);
            Assert.Equal("Fast 0", first["Desription"]);
            AssertResult(plugin.Parser(page, 1), "i1.jpg", "/d1", "89.99", "12");
            Assert.Empty(plugin.Parser(page, 2));
            // Newegg escapes the space as %20 where Amazon and Google use '+'.
            Assert.EndsWith("Description=usb%20cable", plugin.GetUrl("usb cable"));
        }
    }
}
