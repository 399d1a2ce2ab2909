/*
 * Points Utility.urlHeader at a temporary folder as a file URI and writes HTML pages at the paths
 * the lookups request. CreditTitleOf must cut the title at its last dash, give an error text for a
 * missing page or a dashless title, and return nothing for unknown prefixes. CreditOf must take
 * the author from JSON-LD, or leave it empty.
 */
using System;
using System.IO;
using NiconicoIDExtractor;
using Xunit;

namespace Program.Tests
{
    // Utility.urlHeader is static: every lookup test stays in this one class.
    public class LookupTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own folder.
        /// </summary>
        readonly string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "pages-" + Guid.NewGuid().ToString("N"))).FullName;

        public LookupTests()
        {
            // AbsoluteUri turns the folder into a file URL, and the trailing slash makes the
            // appended page path land inside it.
            Utility.urlHeader = new Uri(folder).AbsoluteUri + "/";
        }

        public void Dispose()
        {
            // Resetting the header here lets later code build network addresses again.
            Utility.urlHeader = "https://";
            Directory.Delete(folder, true);
        }

        void WritePage(string address, string html)
        {
            var path = Path.Combine(folder, address);
            // Page paths are nested, so their parent folders must exist first.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, html);
        }

        [Theory]
        [InlineData("sm9", "www.nicovideo.jp/watch/sm9")]
        [InlineData("im10", "seiga.nicovideo.jp/seiga/im10")]
        [InlineData("nc20", "commons.nicovideo.jp/material/nc20")]
        [InlineData("td30", "3d.nicovideo.jp/works/td30")]
        public void CreditTitleOfReadsThePageOfThePrefixAndCutsAtTheLastDash(string id, string address)
        {
            // Only the last dash is cut, so "Song - Part 2 - niconico" keeps its inner dash.
            WritePage(address, "<html><head><title>Song - Part 2 - niconico</title></head></html>");
            Assert.Equal("Song - Part 2", Utility.CreditTitleOf(id));
        }

        [Fact]
        public void CreditTitleOfGivesErrorTextsAndNothingForUnknownPrefixes()
        {
            // No page exists for sm404, so the failed read comes back as text starting with the
            // error header.
            Assert.StartsWith(Utility.errorMessageHeader, Utility.CreditTitleOf("sm404"));
            WritePage("www.nicovideo.jp/watch/sm5", "<html><title>no dash</title></html>");
            Assert.Equal(Utility.errorMessageHeader + "ページが見つからないか不明なエラーが発生しています", Utility.CreditTitleOf("sm5"));
            // An unknown prefix gives an empty string, not an error text.
            Assert.Equal(string.Empty, Utility.CreditTitleOf("xx5"));
        }

        [Fact]
        public void CreditOfReadsTitleAndAuthorFromJsonLd()
        {
            WritePage("www.nicovideo.jp/watch/sm1", "<html><title>Song - niconico</title>\n<script type=\"application/ld+json\">{\"@type\":\"VideoObject\",\n\"author\":{\"@type\":\"Person\",\"name\":\"Maker\"}}</script></html>");
            WritePage("www.nicovideo.jp/watch/sm2", "<html><title>Other - niconico</title></html>");

            var credit = Utility.CreditOf("sm1");
            Assert.Equal("Song", credit.Text);
            Assert.Equal("Maker", credit.Author);

            credit = Utility.CreditOf("sm2");
            Assert.Equal("Other", credit.Text);
            // Without JSON-LD, Author is empty rather than null.
            Assert.Equal(string.Empty, credit.Author);
        }
    }
}
