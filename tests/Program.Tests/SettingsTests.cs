/*
 * Checks three parsers of saved settings text. SettingData hands each parsed value to a callback.
 * AnalysisResult splits an id-list entry at its tags, and AddParagraphData splits a paragraph and
 * its entries.
 */
using System.Collections.Generic;
using System.Linq;
using NiconicoIDExtractor;
using Xunit;

namespace Program.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void SettingDataSkipsMissingOrEmptyKeysAndSplitsAtCommasOrByTheGivenFunction()
        {
            var saveData = new Dictionary<string, string> { { "empty", "" }, { "list", "a,b" } };
            var got = new List<string>();

            // A missing key and an empty value both produce no callback.
            Utility.SettingData(saveData, "missing", got.Add);
            Utility.SettingData(saveData, "empty", got.Add);
            Assert.Empty(got);

            // The default split is at commas, so "a,b" calls got.Add with "a" and then "b".
            Utility.SettingData(saveData, "list", got.Add);
            Assert.Equal(new[] { "a", "b" }, got);

            got.Clear();
            // The given function replaces the comma split, and here keeps the whole string as one
            // value.
            Utility.SettingData(saveData, "list", got.Add, data => new[] { data });
            Assert.Equal(new[] { "a,b" }, got);
        }

        [Fact]
        public void AnalysisResultReadsTheSavedIdListEntry()
        {
            var result = new AnalysisResult("<niconico_id>sm9<niconico_title>Song");
            Assert.Equal(("sm9", "Song"), (result.id, result.title));

            // An empty text after the title tag gives null, not an empty string.
            result = new AnalysisResult("<niconico_id>sm9<niconico_title>");
            Assert.Equal("sm9", result.id);
            Assert.Null(result.title);

            // Without tags the whole string becomes the id.
            result = new AnalysisResult("sm9 title");
            Assert.Equal("sm9 title", result.id);
            Assert.Null(result.title);
        }

        [Fact]
        public void AddParagraphDataReadsTheParagraphAndItsEntries()
        {
            var data = new CreditParagraphData();
            data.AddParagraphData("");
            Assert.Empty(data.paragraphList);

            // The text before the first content tag is the paragraph; each entry's first character
            // sets the flag ('1' true, 'x' false here), and the text after the detail tag is its
            // detail.
            data.AddParagraphData("Music<content_header>1Song<detail_header>Artist<content_header>xOther<detail_header>Band");
            var paragraph = Assert.Single(data.paragraphList);
            Assert.Equal("Music", paragraph.paragraphText);
            Assert.Equal(new[] { (true, "Song", "Artist"), (false, "Other", "Band") },
                paragraph.contentList.Select(entry => (entry.isWriteContent, entry.contentText, entry.detailText)));
        }
    }
}
