/*
 * Builds a temporary folder of UTF-8, Shift_JIS, .aup and .exo files, plus file and folder names
 * that carry ids, and runs Utility.AnalysisPath followed by Utility.Distinct on it. The ids are
 * sorted and compared, once with recursion and once without. Utility.CheckId is then checked on
 * literal strings for its prefixes, digit rules and the digit-bounds overload.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using NiconicoIDExtractor;
using Xunit;

namespace Program.Tests
{
    public class AnalysisTests
    {
        /// <summary>
        /// Distinct takes the list by ref and removes duplicates in place before the ids are
        /// projected, so the result keeps AnalysisPath's order and callers must sort it.
        /// </summary>
        static string[] IdsOf(string path, bool isRecursive)
        {
            var list = Utility.AnalysisPath(path, isRecursive);
            Utility.Distinct(ref list);
            return list.Select(result => result.id).ToArray();
        }

        [Fact]
        public void AnalysisPathFindsEachIdOnceInTextAupExoAndNames()
        {
            // A GUID-named folder keeps each run apart from any other run or leftovers.
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "analysis-" + Guid.NewGuid().ToString("N"))).FullName;
            // Registering the code-pages provider is needed before GetEncoding("shift_jis") on
            // .NET Core, which otherwise throws.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            var shiftJis = Encoding.GetEncoding("shift_jis");
            try
            {
                // sm9 occurs twice in one file but is expected once, so Distinct must drop the
                // repeat.
                File.WriteAllText(Path.Combine(folder, "utf8.txt"), "動画 sm9 と sm9", new UTF8Encoding(false));
                File.WriteAllText(Path.Combine(folder, "sjis.txt"), "素材の番号 nc100 です", shiftJis);
                File.WriteAllText(Path.Combine(folder, "project.aup"), "画像 im200 ", shiftJis);
                // "td300" as an .exo text= line: four hex digits a character, the code first.
                File.WriteAllText(Path.Combine(folder, "scene.exo"), "[0.0]\r\ntext=74006400330030003000\r\n");
                // The file is empty, so sm77 can only come from its name.
                File.WriteAllText(Path.Combine(folder, "sm77 clip.txt"), "");
                // im55 lives only in this folder's name and appears in both lists, while sm999
                // inside it appears only in the recursive one.
                var sub = Directory.CreateDirectory(Path.Combine(folder, "im55 folder")).FullName;
                File.WriteAllText(Path.Combine(sub, "deep.txt"), "sm999");

                var recursive = IdsOf(folder, true);
                // An ordinal sort makes the comparison independent of culture and of
                // AnalysisPath's return order.
                Assert.Equal(new[] { "im200", "im55", "nc100", "sm77", "sm9", "sm999", "td300" }, recursive.OrderBy(id => id, StringComparer.Ordinal));
                Assert.Equal(recursive.Length, recursive.Distinct().Count());

                Assert.Equal(new[] { "im200", "im55", "nc100", "sm77", "sm9", "td300" }, IdsOf(folder, false).OrderBy(id => id, StringComparer.Ordinal));
            }
            finally
            {
                // The recursive delete sits in finally, so the folder goes even when an assertion
                // fails.
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void CheckIdTakesFourPrefixesNoLeadingZeroAndAtMostTwelveDigits()
        {
            // xx12 and ab3 lack an accepted prefix and are dropped, and the results follow the
            // order of the text.
            Assert.Equal(new[] { "sm1", "im23", "nc456", "td7890" }, Utility.CheckId("sm1 im23 nc456 td7890 xx12 ab3"));
            // A leading zero rejects the whole id rather than being skipped.
            Assert.Empty(Utility.CheckId("sm0123"));
            // Thirteen digits give the first twelve: the match is cut short, not rejected.
            Assert.Equal(new[] { "sm123456789012" }, Utility.CheckId("sm1234567890123"));
        }

        [Fact]
        public void CheckIdWithBoundsFindsTheSameAtOneToTwelveAndLessWhenNarrower()
        {
            var text = "sm1 im23 nc456 td1234567890123";
            Assert.Equal(Utility.CheckId(text), Utility.CheckId(text, 1, 12));
            // With bounds 2 to 4, sm1 has too few digits and is dropped, while td1234567890123 is
            // cut to td1234.
            Assert.Equal(new[] { "im23", "nc456", "td1234" }, Utility.CheckId(text, 2, 4));
        }
    }
}
