/*
 * Finds niconico-style IDs (im, nc, sm or td followed by a number) in text, file paths and file
 * contents, and fetches page titles and authors for them. AnalysisPath walks a file or folder,
 * reads each file's text and passes both the path and the text to CheckId, which also decodes hex
 * "text=" lines before matching. The ListBox helpers add, delete and join AnalysisResult items.
 * CreditOf and CreditTitleOf build a page address from urlHeader and the ID prefix, download it
 * through HtmlOf and read the title and JSON-LD author. idPattern and urlHeader are static, so
 * every caller shares them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Microsoft.Win32;
using Hnx8.ReadJEnc;
using System.IO;

namespace NiconicoIDExtractor{
	public interface ITextParser{
		string GetText();
		string GetSaveText();
	}
	public class Utility{
		/// <summary>
		/// Prefix, then a non-zero digit and up to 11 more, so 1 to 12 digits: "sm9" and
		/// "sm123456789012" match.
		/// </summary>
		private static readonly string defaultIdPattern = @"(im|nc|sm|td)[1-9]\d{0,11}";
		public static readonly string errorMessageHeader = "connection error: ";
		public static string URLCheckDefaultText { get => "クリックでタイトルを取得"; }
		/// <summary>
		/// Used by CheckId when no pattern is passed; SetIdPattern changes it for every caller
		/// although it is an instance method.
		/// </summary>
		public static string idPattern = defaultIdPattern;
		// The start of the niconico page addresses; a test points it at a folder of its own pages.
		public static string urlHeader = "https://";
		public static readonly string SEPARATOR = AnalysisResult.SEPARATOR;
		public static string TitleUpdateText { get => "クリックでタイトルを更新"; }
		public class CreditData{
			public string Text { get; set; }
			public string Author { get; set; }
		}
		/// <summary>
		/// Registers the code-page encodings so the "shift_jis" lookup in AnalysisPath works;
		/// without it GetEncoding throws on .NET Core and later.
		/// </summary>
		static Utility() { System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance); }
		public void SetIdPattern(string pattern) { idPattern = pattern; }
		/// <summary>
		/// Every item must be a T or the cast throws; an empty list gives an empty string, and a
		/// comma is added only once some text has been collected.
		/// </summary>
		public static string CreateSaveTextFrom<T>(ListBox listBox) where T : ITextParser
		{
			string returnValue = string.Empty;
			foreach (T item in listBox.Items)
			{
				if (!string.IsNullOrEmpty(returnValue)){returnValue += ",";}
				returnValue += item.GetText();
			}
			return returnValue;
		}
		/// <summary>
		/// A missing or empty key does nothing; "sm1,sm2" with no splitFunc calls
		/// settingFunc("sm1") and then settingFunc("sm2").
		/// </summary>
		public static void SettingData(Dictionary<string, string> saveData, string key, Action<string> settingFunc, Func<string, string[]> splitFunc = null)
		{
			if (saveData.ContainsKey(key) && !string.IsNullOrEmpty(saveData[key]))
			{
				foreach (var needToAdd in (splitFunc != null) ? splitFunc(saveData[key]) : saveData[key].Split(','))
				{
					settingFunc(needToAdd);
				}
			}
		}
		public static void RegisterId(ref ListBox listBox, string text)
		{
			foreach (var id in CheckId(text))
			{
				bool notExists = true;
				// The scan also sees items added for earlier IDs, so an ID repeated within the
				// text is added once.
				foreach (AnalysisResult analysisResult in listBox.Items) { if (analysisResult.id == id) { notExists = false; break; } }
				if (notExists) { listBox.Items.Add(new AnalysisResult(id)); }
			}
		}
		public static bool DeleteSelectedItems(ref ListBox list, KeyEventArgs e)
		{
			bool flag = e.Key == Key.Delete;
			if (flag && 0 < list.SelectedItems.Count)
			{
				// Removing the selected item moves SelectedIndex to the next remaining selected
				// one, or -1 when none is left, which ends the loop.
				while (-1 < list.SelectedIndex)
				{
					list.Items.RemoveAt(list.SelectedIndex);
				}
			}

			// True for the Delete key even when nothing was selected.
			return flag;
		}
		public static List<AnalysisResult> AnalysisResultListOf(List<string> idList)
		{
			List<AnalysisResult> list = new List<AnalysisResult>();
			foreach (var id in idList) {
				list.Add(new AnalysisResult(id));
			}
			return list;
		} 
		//再帰的に分析する場合に余計に分析するのを防ぐためにパスの分析は外だし
		public static List<AnalysisResult> AnalysisPath(string path, bool isRecursiveAnalysisPath)
		{
			var idList = new List<AnalysisResult>();
			Action<string> checkFunc = (file) =>
			{ 
				var text = "";
				var fileInfo = new FileInfo(file);
				using (var fileReader = new FileReader(fileInfo)) {
					fileReader.Read(fileInfo);
					text = fileReader.Text;
				}
				// For .aup files the FileReader text is replaced by a Shift_JIS read of the whole
				// file.
				if (Path.GetExtension(file) == ".aup") {
					text = File.ReadAllText(file, System.Text.Encoding.GetEncoding("shift_jis"));
				}
				// The path is searched too, so IDs in folder or file names count; a file's path is
				// also searched at the directory loop, so results can hold repeats.
				idList.AddRange(AnalysisResultListOf(CheckId(file)));
				idList.AddRange(AnalysisResultListOf(CheckId(text)));
			};
			if (File.GetAttributes(path).HasFlag(FileAttributes.Directory)) {
				foreach (string file in Directory.GetFileSystemEntries(path)) {
					idList.AddRange(AnalysisResultListOf( CheckId(file)));
					bool isDirectory = File.GetAttributes(file).HasFlag(FileAttributes.Directory);
					// Without recursion a subfolder's name is searched but not its contents.
					if (isRecursiveAnalysisPath && isDirectory) {
						idList.AddRange(AnalysisPath(file, isRecursiveAnalysisPath));
					}
					else if (!isDirectory) {
						checkFunc(file);
					}
				}
			}
			else {
				checkFunc(path);
			}


			return idList;
		}
		// The IDs whose number has from minLength to maxLength digits.
		public static List<string> CheckId(string text, int minLength, int maxLength)
		{
			// The tripled braces give a literal brace around the interpolated counts; minLength 2
			// and maxLength 4 give [1-9]\d{1,3}, matching sm12 to sm1234.
			return CheckId(text, $@"(im|nc|sm|td)[1-9]\d{{{minLength - 1},{maxLength - 1}}}");
		}
		public static List<string> CheckId(string text, string pattern = null)
		{
			List<string> temporaryArray = new List<string>();
			if (!string.IsNullOrEmpty(text))
			{
				List<string> _values = new List<string>();
				string _decodeText = string.Empty;
				_values.Add(text);
				// Each hex group is read four characters at a time: the first two form a code
				// point and the last two are skipped, so "73006d00" decodes to "sm" and "0000"
				// gives a null that is dropped.
				foreach (Match item in Regex.Matches(text, @"text=([a-f\d]+)\r\n"))
				{
					int byteCount = 0;
					string _tempText = string.Empty;
					string _byteText = string.Empty;
					string fileValue = item.Groups[1].Value;
					
					for (int i = 0; i < fileValue.Length; i++)
					{
						char c = fileValue[i];
						switch(byteCount)
						{
							case 0: {
								_byteText = string.Empty + c.ToString();
								break;
							}
							case 1: {
								_byteText += c.ToString();
								_decodeText = char.ConvertFromUtf32(Convert.ToInt32(_byteText, 16));
								if (_decodeText != "\0"){ _tempText += _decodeText; }
								break;
							}
						}
						if (4 <= ++byteCount) { byteCount = 0; }
					}
					_values.Add(_tempText);
				}
				foreach (string file in _values)
				{
					// Nulls are stripped before matching; the original text is matched first, then
					// each decoded line, and duplicates are kept.
					_decodeText = file.Replace("\0", "");
					foreach (Match item in Regex.Matches(_decodeText, pattern ?? idPattern))
					{
						temporaryArray.Add(item.Value);
					}
				}
			}
			return temporaryArray;
		}
		public static void Distinct(ref List<AnalysisResult> list)
		{
			List<AnalysisResult> collect = new List<AnalysisResult>();
			// Keeps the first item for each id in order and replaces the caller's list through
			// ref.
			foreach (var item in list) { if (collect.Find(data => data.id == item.id) == null) { collect.Add(item); } }
			list = collect;
		}
		public static string HtmlOf(string url)
		{
			using WebClient client = new WebClient();
			String htmlString = string.Empty;
			try
			{
				using (Stream st = client.OpenRead(url))
				{
					using (StreamReader sr = new StreamReader(st))
					{
						htmlString = sr.ReadToEnd();
					}
				}
			}
			catch (Exception e)
			{
				// Failures come back as text starting with errorMessageHeader rather than as
				// exceptions.
				htmlString = errorMessageHeader + e.Message;
			}
			return htmlString;
		}

		public static string NewTitleUpdateTime()
		{
			// "g" is the current culture's short date and short time.
			return DateTime.Now.ToString("g");
		}
		public static string[] SplitDataOf(string text, string header)
		{
			return text.Split(new[] { header }, StringSplitOptions.None);
		}
		// The title as CreditTitleOf gives it and the author's name from the page's JSON-LD, from one read.
		public static CreditData CreditOf(string id)
		{
			var credit = new CreditData() { Text = CreditTitleOf(id, out string html), Author = string.Empty };
			Match script = Regex.Match(html, @"<script type=""application/ld\+json"">(.*?)</script>", RegexOptions.Singleline);
			// The author is set only when "author" is an object with a "name"; a non-string name
			// gives an empty author.
			if (script.Success && JsonPerser.Parse(script.Groups[1].Value).TryGetValue("author", out object author)
				&& author is Dictionary<string, object> authorData && authorData.TryGetValue("name", out object name))
			{
				credit.Author = name as string ?? string.Empty;
			}
			return credit;
		}
		public static string CreditTitleOf(string id)
		{
			return CreditTitleOf(id, out _);
		}
		static string CreditTitleOf(string id, out string titleTag)
		{
			titleTag = string.Empty;
			string url = string.Empty;
			// The first prefix found in the order sm, im, nc, td picks the site; an ID with none
			// of them gives an empty string and no request.
			if (id.Contains("sm")){ url = urlHeader + "www.nicovideo.jp/watch/" + id; }
			else if (id.Contains("im")){ url = urlHeader + "seiga.nicovideo.jp/seiga/" + id; }
			else if (id.Contains("nc")){ url = urlHeader + "commons.nicovideo.jp/material/" + id; }
			else if (id.Contains("td")){ url = urlHeader + "3d.nicovideo.jp/works/" + id; }

			if (!string.IsNullOrEmpty(url))
			{
				titleTag = Utility.HtmlOf(url);
				// The greedy group ends at the last " - ", so "<title>A - B - site</title>" gives
				// "A - B".
				foreach (Match match in Regex.Matches(titleTag, @"<title>(.*) - .*</title>"))
				{
					if (1 < match.Groups.Count) { return match.Groups[1].Value; }
				}
				// titleTag keeps the whole page, or the error text, for CreditOf.
				if (titleTag.Contains(errorMessageHeader)) { return titleTag; }
				return errorMessageHeader + "ページが見つからないか不明なエラーが発生しています";
			}
			return string.Empty;

		}
	}
}
