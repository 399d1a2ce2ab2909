/*
 * Backs the main window. The user collects files and folders into a target list.
 * AnalysisButton_Click runs Utility.AnalysisPath on each eligible target, and UpdateAnalysisIdList
 * then merges that result with the added-ID list, removes ignored IDs, sorts, can look up titles,
 * and fills idListBox and the space-joined text box. Credit text is built from the idListBox rows,
 * and a second paragraph-based credit is built from creditParagraphData. Window_Loaded copies
 * AppSettings into saveData and restores the controls; Window_Closing updates saveData and writes
 * it to the executable's config file, so loading must happen before closing. A static
 * IdLibraryList holds per-ID library entries for every window instance.
 */
using Hnx8.ReadJEnc;
using Microsoft.WindowsAPICodePack.Dialogs;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Media;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace NiconicoIDExtractor
{
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MainWindow
    {
        //アプリ設定保存用
        Dictionary<string, string> saveData;

        //  解析リスト
        List<AnalysisResult> analysisIdList = new List<AnalysisResult>();

        //  クレジット文字列保存用
        CreditParagraphData creditParagraphData = new CreditParagraphData();

        //  動画情報を取得する
        public bool ExtractWithConnect
        {
            // True only when the box is checked; both unchecked and the indeterminate null state
            // read as false.
            get => connectCheckBox.IsChecked == true;
            set => connectCheckBox.IsChecked = value;
        }

        //  無効なIDを含めない
        public bool IsIgnoreErrorId
        {
            // Uses the same null-as-false reading as ExtractWithConnect, applied to the
            // isIgnoreErrorId check box.
            get => isIgnoreErrorId.IsChecked == true;
            set => isIgnoreErrorId.IsChecked = value;
        }

        public bool UseOtherCreditTextFormat { get; set; }
        public bool IsOutputDefaultParagraphId { get; set; }
        public string OtherIdParagraphName { get; set; }
        public bool IsSkipInfix { get; set; }

        //  段落の選択肢(この版の段落はIDを持たないので既定の一つだけ)
        public Dictionary<string, string> ParagraphDictionary { get; } = new Dictionary<string, string>()
        {
            { AnalysisResultStackPanel.DEFAULT_COMBO_BOX_ID, AnalysisResultStackPanel.DEFAULT_COMBO_BOX_CONTENT },
        };

        //  IDライブラリ
        public static List<LibraryData> IdLibraryList { get; } = new List<LibraryData>();

        /// <summary>
        /// Appends without looking for an entry with the same ID; callers that may repeat an ID
        /// should use PutIdLibraryList, which replaces instead.
        /// </summary>
        public static void AddIdLibraryList(LibraryData data)
        {
            IdLibraryList.Add(data);
        }

        public static void SortIdLibraryList()
        {
            // Same order as the ID list.
            IdLibraryList.Sort((a, b) => string.Compare(a.Id, b.Id));
        }

        /// <summary>
        /// Returns the first entry whose Id matches exactly, or null when none matches.
        /// </summary>
        public static LibraryData LibraryDataOf(string id)
        {
            return IdLibraryList.Find(data => data.Id == id);
        }

        /// <summary>
        /// Builds a new entry through LibraryData.NewLibraryDataFrom and stores it in place of any
        /// entry with the same ID, then returns that new object.
        /// </summary>
        public static LibraryData UpdateLibraryData(string id)
        {
            var data = LibraryData.NewLibraryDataFrom(id, true);
            PutIdLibraryList(data);
            return data;
        }

        /// <summary>
        /// Instance entry point to the static replace-or-append store.
        /// </summary>
        public void UpdateIdListFrom(LibraryData data)
        {
            PutIdLibraryList(data);
        }

        // Replaces the entry of the same ID, or appends when there is none.
        private static void PutIdLibraryList(LibraryData data)
        {
            // FindIndex returns -1 when no entry has this ID; a match is overwritten at its index,
            // so the entry keeps its position in the list.
            var index = IdLibraryList.FindIndex(item => item.Id == data.Id);
            if (index != -1)
            {
                IdLibraryList[index] = data;
            }
            else
            {
                // New IDs are added at the end and the list is not re-sorted here, so call
                // SortIdLibraryList when order matters.
                AddIdLibraryList(data);
            }
        }

        /// <summary>
        /// Copies the editable fields of one result row into the library entry for that row's ID.
        /// If no entry exists, it creates and appends one. The entry object is changed in place, so
        /// any holder of the same reference sees the new values.
        /// </summary>
        public void UpdateLibraryDataFrom(AnalysisResultStackPanel row)
        {
            var data = LibraryDataOf(row.idBox.Text);
            if (data == null)
            {
                data = new LibraryData() { Id = row.idBox.Text };
                AddIdLibraryList(data);
            }
            data.CreditData = new Utility.CreditData() { Text = row.titleTextBox.Text, Author = row.authorTextBox.Text };
            data.LastTitleUpdateTime = row.lastUpdate;
            data.IsOutput = row.isOutputCheckBox.IsChecked == true;
            // ParagraphId changes only when a paragraph is selected; with no selection the entry
            // keeps its previous paragraph.
            if (row.paragraphComboBox.SelectedItem != null)
            {
                data.ParagraphId = row.paragraphComboBox.SelectedId();
            }
        }

        //  保存されたウィンドウの大きさと位置("w,h"、"l,t"、"True"/"False")を読む
        public static void LoadWindowSize(ref WindowSettingData data, string sizeKey, string posKey, string maximizedKey)
        {
            // Each key is optional: a missing setting leaves the matching fields of data as they
            // were, so callers should fill data with defaults first. Values are split on commas
            // and parsed with the current culture; for example "800,600" gives width 800 and
            // height 600, while a value with one part or a non-number throws.
            var settings = ConfigurationManager.AppSettings;
            if (settings[sizeKey] is string size)
            {
                var values = size.Split(',');
                data.width = double.Parse(values[0]);
                data.height = double.Parse(values[1]);
            }
            if (settings[posKey] is string position)
            {
                var values = position.Split(',');
                data.left = double.Parse(values[0]);
                data.top = double.Parse(values[1]);
            }
            if (settings[maximizedKey] is string isMaximized)
            {
                // bool.Parse accepts "True" or "False" in any letter case and throws on any other
                // text.
                data.isMaximized = bool.Parse(isMaximized);
            }
        }

        public MainWindow()
        {
            // Creates the controls declared in XAML; the control fields are null until this call
            // returns.
            InitializeComponent();
        }

        /// <summary>
        /// Every AppSettings key is copied into saveData first, so keys this window never rewrites
        /// are still written back on close.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            //  最初に保存しておく
            saveData = new Dictionary<string, string>();
            foreach (var key in ConfigurationManager.AppSettings.AllKeys)
            {
                saveData.Add(key, ConfigurationManager.AppSettings[key]);
            }

            //  解析リスト
            Utility.SettingData(saveData, "analysisList", (string data) => AddAnalysisTargetListBoxItem(data));

            //  つけ足すidリスト
            Utility.SettingData(saveData, "otherIdList", (string data) => { addIdListBox.Items.Add(new AnalysisResult(data)); });

            //  除外idリスト
            Utility.SettingData(saveData, "ignoreIdList", (string data) => { ignoreIdListBox.Items.Add(new AnalysisResult(data)); });

            //  解析後idリスト
            Utility.SettingData(saveData,
                                "copyText",
                                (string data) =>
                                {
                                    // An empty saved text disables the box and shows the
                                    // placeholder, the same state UpdateContentTreeText produces
                                    // for an empty list; SaveButton_Click relies on the disabled
                                    // state to skip the placeholder.
                                    contentTreeText.IsEnabled = !string.IsNullOrEmpty(data);
                                    contentTreeText.Text = contentTreeText.IsEnabled ? data : "未解析";
                                });

            //  最終解析idリスト
            Utility.SettingData(saveData,
                                "idList",
                                (string data) => { analysisIdList.Add(new AnalysisResult(data)); },
                                (string data) =>
                                {
                                    // Window_Closing writes each entry as ID_HEADER followed by
                                    // its data, with no other separator. Splitting on ID_HEADER
                                    // removes the marker, so the loop adds it back to each piece.
                                    // A saved value made of ID_HEADER+x and ID_HEADER+y therefore
                                    // yields exactly those two strings again for the
                                    // AnalysisResult constructor.
                                    if (data.Contains(AnalysisResult.ID_HEADER))
                                    {
                                        string[] dataNameArray = new[] { AnalysisResult.ID_HEADER };
                                        // RemoveEmptyEntries drops the empty piece in front of the
                                        // first marker.
                                        string[] rawArray = data.Split(dataNameArray, StringSplitOptions.RemoveEmptyEntries);
                                        string[] resultArray = new string[rawArray.Length];
                                        for (int i = 0; i < rawArray.Length; ++i)
                                        {
                                            resultArray[i] = AnalysisResult.ID_HEADER + rawArray[i];
                                        }
                                        return resultArray;
                                    }
                                    // Used for values that contain no header: a plain comma split,
                                    // which keeps empty pieces.
                                    return data.Split(new[] { ',' }); ;
                                });

            //  解析チェック
            Utility.SettingData(saveData, "isConnect", (string data) => { connectCheckBox.IsChecked = bool.Parse(data); });

            //  クレジット
            Utility.SettingData(saveData, "credit", (string data) => { creditTextBox.Text = data; });
            // bool.Parse throws on any text other than True or False, so these flags must hold
            // values written by Window_Closing.
            Utility.SettingData(saveData, "creditWithTitle", (string data) => { isCreateWithTitle.IsChecked = bool.Parse(data); });
            Utility.SettingData(saveData, "creditIgnoreError", (string data) => { isIgnoreErrorId.IsChecked = bool.Parse(data); });
            Utility.SettingData(saveData, "creditPrefix", (string data) => { creditPrefixTextBox.Text = data; });
            Utility.SettingData(saveData, "creditSeparator", (string data) => { creditSeparatorTextBox.Text = data; });
            Utility.SettingData(saveData, "creditSuffix", (string data) => { creditSuffixTextBox.Text = data; });

            //  その他クレジット
            //  段落
            Utility.SettingData(saveData,
                                "otherCreditKind",
                                (string data) => { creditParagraphData.AddParagraphData(data); },
                                (string data) =>
                                {
                                    // Splits on PARAGRAPH_HEADER, the marker Window_Closing writes
                                    // before each paragraph. Each piece holds one paragraph's text
                                    // followed by its CONTENT_HEADER entries and is passed to
                                    // AddParagraphData.
                                    string[] dataNameArray = new[] { CreditParagraphData.PARAGRAPH_HEADER };
                                    return data.Split(dataNameArray, StringSplitOptions.RemoveEmptyEntries);
                                });
            // The grids are added only after every saved paragraph has been parsed. Later
            // paragraphs come from AddParagraphButton_Click, which adds to both lists together so
            // they stay in the same order.
            foreach (var paragraphData in creditParagraphData.paragraphList)
            {
                paragraphListBox.Items.Add(paragraphData.paragraphGrid);
            }
            Utility.SettingData(saveData, "otherCreditPrefix", (string data) => { otherCreditPrefixTextBox.Text = data; });
            Utility.SettingData(saveData, "otherCreditSeparator", (string data) => { otherCreditSeparatorTextBox.Text = data; });
            Utility.SettingData(saveData, "otherCreditSuffix", (string data) => { otherCreditSuffixTextBox.Text = data; });

            //  それぞれのプレフィックス
            Utility.SettingData(saveData, "paragraphPrefix", (string data) => { paragraphPrefixText.Text = data; });
            Utility.SettingData(saveData, "paragraphSuffix", (string data) => { paragraphSuffixText.Text = data; });
            Utility.SettingData(saveData, "contentPrefix", (string data) => { contentPrefixText.Text = data; });
            Utility.SettingData(saveData, "contentSuffix", (string data) => { contentSuffixText.Text = data; });

            //  最も外側のプレフィックス
            Utility.SettingData(saveData, "otherCredit", (string data) => { otherCreditTextBox.Text = data; });

            Utility.SettingData(saveData, "creditTabIndex", (string data) => { creditTab.SelectedIndex = int.Parse(data); });

            // Rebuilds the lists without title lookup (isCheckTitle false), so loading never calls
            // Utility.CreditTitleOf. It also replaces the text restored from copyText with text
            // rebuilt from the restored lists.
            UpdateAnalysisIdList();
        }

        /// <summary>
        /// Needs saveData from Window_Loaded. Each control is written back under the same key it
        /// was read from, and then the whole dictionary is saved.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            WriteSaveData("analysisList", Utility.CreateSaveTextFrom<PathData>(analysisTargetListBox));
            WriteSaveData("otherIdList", Utility.CreateSaveTextFrom<AnalysisResult>(addIdListBox));
            WriteSaveData("ignoreIdList", Utility.CreateSaveTextFrom<AnalysisResult>(ignoreIdListBox));
            WriteSaveData("copyText", contentTreeText.Text);

            //  最後のIDリスト
            string openObjectID = string.Empty;
            foreach (AnalysisResult data in analysisIdList)
            {
                // Entries are joined with no separator, each as ID_HEADER, id, TITLE_HEADER and
                // title. Only analysisIdList is stored here; added and ignored IDs have their own
                // keys and are applied again on load.
                openObjectID += AnalysisResult.ID_HEADER + data.id + AnalysisResult.TITLE_HEADER + data.title;
            }
            WriteSaveData("idList", openObjectID);

            WriteSaveData("isConnect", (connectCheckBox.IsChecked == true).ToString());

            WriteSaveData("credit", creditTextBox.Text);
            WriteSaveData("creditWithTitle", (isCreateWithTitle.IsChecked == true).ToString());
            WriteSaveData("creditIgnoreError", (isIgnoreErrorId.IsChecked == true).ToString());
            WriteSaveData("creditPrefix", creditPrefixTextBox.Text);
            WriteSaveData("creditSeparator", creditSeparatorTextBox.Text);
            WriteSaveData("creditSuffix", creditSuffixTextBox.Text);

            WriteSaveData("paragraphPrefix", paragraphPrefixText.Text);
            WriteSaveData("paragraphSuffix", paragraphSuffixText.Text);
            WriteSaveData("contentPrefix", contentPrefixText.Text);
            WriteSaveData("contentSuffix", contentSuffixText.Text);

            WriteSaveData("otherCreditPrefix", otherCreditPrefixTextBox.Text);
            WriteSaveData("otherCreditSeparator", otherCreditSeparatorTextBox.Text);
            WriteSaveData("otherCreditSuffix", otherCreditSuffixTextBox.Text);
            // Writes each paragraph as PARAGRAPH_HEADER plus its text. Each of its contents
            // follows as CONTENT_HEADER, a 1 or 0 for isWriteContent, the content text,
            // DETAIL_HEADER and the detail text. Window_Loaded splits this string back on
            // PARAGRAPH_HEADER.
            string stringData = string.Empty;
            foreach (CreditParagraphData.ParagraphData paragraphInfo in creditParagraphData.paragraphList)
            {
                stringData += CreditParagraphData.PARAGRAPH_HEADER + paragraphInfo.paragraphText;
                foreach (CreditParagraphData.DataPair contentInfo in paragraphInfo.contentList)
                {
                    stringData += CreditParagraphData.CONTENT_HEADER + (contentInfo.isWriteContent ? "1" : "0") + contentInfo.contentText + CreditParagraphData.DETAIL_HEADER + contentInfo.detailText;
                }
            }
            WriteSaveData("otherCreditKind", stringData);
            WriteSaveData("otherCredit", otherCreditTextBox.Text);

            WriteSaveData("creditTabIndex", creditTab.SelectedIndex.ToString());

            //  設定を保存する。
            Configuration configFile = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            foreach (var pair in saveData)
            {
                // Replaces the value of a key that already exists and adds any key that is
                // missing.
                if (configFile.AppSettings.Settings.AllKeys.Contains(pair.Key))
                {
                    configFile.AppSettings.Settings[pair.Key].Value = pair.Value;
                }
                else
                {
                    configFile.AppSettings.Settings.Add(pair.Key, pair.Value);
                }
            }
            // Writes the changes to the executable's .config file, which Window_Loaded reads at
            // the next start.
            configFile.Save();
        }

        /// <summary>
        /// Replaces or adds, so a key written twice in one closing keeps only its last value and
        /// Add never meets a duplicate key.
        /// </summary>
        private void WriteSaveData(string key, string value)
        {
            if (saveData.ContainsKey(key))
            {
                saveData[key] = value;
            }
            else
            {
                saveData.Add(key, value);
            }
        }

        /// <summary>
        /// Shared by loading, the pickers and drag-and-drop. A path is added only when the PathData
        /// built from it has a non-empty path; any other path is dropped without a message.
        /// </summary>
        private void AddAnalysisTargetListBoxItem(string path)
        {
            PathData addData = new PathData(path);
            if (!string.IsNullOrEmpty(addData.path))
            {
                analysisTargetListBox.Items.Add(addData);
            }
        }

        /// <summary>
        /// ファイル、フォルダ指定ボタンの処理
        /// </summary>
        /// <param name="title"></param>
        /// <param name="isFolderPicker"></param>
        private void SelectButtonFunc(string title, bool isFolderPicker)
        {
            // The dialog is disposed by the using block. Cancelling adds nothing, and in folder
            // mode FileName holds the chosen folder.
            using (CommonOpenFileDialog dialog = new CommonOpenFileDialog()
            {
                Title = title,
                RestoreDirectory = true,
                IsFolderPicker = isFolderPicker,
            })
            {
                if (dialog.ShowDialog() != CommonFileDialogResult.Ok)
                    return;

                AddAnalysisTargetListBoxItem(dialog.FileName);
            }
        }

        /// <summary>
        /// ファイル指定ボタンの処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FileSelectButton_Click(object sender, RoutedEventArgs e)
        {
            SelectButtonFunc("ファイルを選択してください", false);
        }

        /// <summary>
        /// フォルダ指定ボタンの処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FolderSelectButton_Click(object sender, RoutedEventArgs e)
        {
            SelectButtonFunc("フォルダを選択してください", true);
        }

        /// <summary>
        /// 解析ボタンの処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AnalysisButton_Click(object sender, RoutedEventArgs e)
        {
            // Each analysis starts from scratch. Only targets whose row brush is the same object
            // as Brushes.White or Brushes.Yellow are analysed; other colours are skipped.
            analysisIdList.Clear();
            foreach (PathData data in analysisTargetListBox.Items)
            {
                if (data.backgroundColor == Brushes.White || data.backgroundColor == Brushes.Yellow)
                {
                    analysisIdList.AddRange(Utility.AnalysisPath(data.path, data.isRecursiveAnalysisPath));
                }
            }
            Utility.Distinct(ref analysisIdList);

            // true asks for titles of entries that have none, but only when the connect box is
            // checked.
            UpdateAnalysisIdList(true);
        }

        /// <summary>
        /// Builds the displayed list from a copy of analysisIdList and leaves that list unchanged.
        /// It appends added IDs that are not present yet, removes the first match of each ignored
        /// ID, removes duplicates and sorts by ID. For example, analysed b, a with added c and
        /// ignored a gives b, c.
        /// </summary>
        private void UpdateAnalysisIdList(bool isCheckTitle = false)
        {
            List<AnalysisResult> displayAnalysisList = new List<AnalysisResult>(analysisIdList);

            foreach (AnalysisResult data in addIdListBox.Items)
            {
                if (displayAnalysisList.Find(newData => data.id == newData.id) == null)
                {
                    // Added IDs enter as new results built from the ID alone, so they start
                    // without a title.
                    displayAnalysisList.Add(new AnalysisResult(data.id));
                }
            }

            foreach (AnalysisResult data in ignoreIdListBox.Items)
            {
                AnalysisResult removeData = displayAnalysisList.Find(newData => data.id == newData.id);
                if (removeData != null)
                {
                    displayAnalysisList.Remove(removeData);
                }
            }

            Utility.Distinct(ref displayAnalysisList);
            // Sorting comes before title lookup and display, so idListBox, the text box and the
            // credits all follow ID order.
            displayAnalysisList.Sort((a, b) => string.Compare(a.id, b.id));

            //  動画情報を取得する
            if (isCheckTitle)
            {
                // Only empty titles are looked up, so titles already known are kept. The wait
                // cursor is shown for the duration of the loop.
                if (connectCheckBox.IsChecked == true)
                {
                    //  取得中のみ砂時計カーソルへ変更する。
                    Cursor = Cursors.Wait;
                    foreach (AnalysisResult data in displayAnalysisList)
                    {
                        if (string.IsNullOrEmpty(data.title))
                        {
                            data.title = Utility.CreditTitleOf(data.id);
                        }
                    }
                    Cursor = Cursors.Arrow;
                }
            }

            UpdateContentTreeText(displayAnalysisList);

            // The list box is refilled with the current display objects, and
            // CreateCreditButton_Click reads these objects directly.
            if (idListBox.Items.Count > 0)
            {
                idListBox.Items.Clear();
            }
            foreach (AnalysisResult data in displayAnalysisList)
            {
                idListBox.Items.Add(data);
            }
        }

        /// <summary>
        /// Joins the IDs with single spaces, so a, b, c gives "a b c". An empty list disables the
        /// box and shows the placeholder instead.
        /// </summary>
        private void UpdateContentTreeText(List<AnalysisResult> displayAnalysisList)
        {
            contentTreeText.IsEnabled = displayAnalysisList.Count > 0;
            if (contentTreeText.IsEnabled)
            {
                contentTreeText.Text = string.Empty;
                foreach (AnalysisResult data in displayAnalysisList)
                {
                    contentTreeText.Text += (string.IsNullOrEmpty(contentTreeText.Text) ? string.Empty : " ") + data.id;
                }
            }
            else
            {
                contentTreeText.Text = "未解析";
            }
        }

        /// <summary>
        /// 結果をファイルへ保存するボタンの処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            // The box is disabled while it shows the "not analysed" placeholder, which is not saved.
            if (contentTreeText.IsEnabled && !string.IsNullOrEmpty(contentTreeText.Text))
            {
                using (CommonOpenFileDialog dialog = new CommonOpenFileDialog()
                {
                    Title = "保存先のテキストファイルを選んでください",
                    RestoreDirectory = true,
                    IsFolderPicker = false,
                    DefaultExtension = ".txt",
                })
                {
                    if (dialog.ShowDialog() != CommonFileDialogResult.Ok)
                        return;

                    // WriteAllText overwrites an existing file and writes UTF-8 without a byte
                    // order mark; the beep confirms the write.
                    File.WriteAllText(dialog.FileName, contentTreeText.Text);
                    SystemSounds.Beep.Play();
                }
            }
        }

        /// <summary>
        /// 共通idへつけ足すボタンの処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AddCommonId_Click(object sender, RoutedEventArgs e)
        {
            // Passes the typed text to Utility.RegisterId for addIdListBox, then recomputes with
            // title lookup so the new ID appears at once.
            Utility.RegisterId(ref addIdListBox, addText.Text);
            UpdateAnalysisIdList(true);
            addText.Text = string.Empty;
        }

        /// <summary>
        /// 除外idへつけ足すボタンの処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AddIgnoreIdButton_Click(object sender, RoutedEventArgs e)
        {
            // Same flow for the ignore list: after registering, the ID disappears from the
            // displayed results.
            Utility.RegisterId(ref ignoreIdListBox, ignoreText.Text);
            UpdateAnalysisIdList(true);
            ignoreText.Text = string.Empty;
        }

        private void AddText_KeyUp(object sender, KeyEventArgs e)
        {
            // Return submits only non-empty text. The click handler is called directly because
            // KeyEventArgs is a RoutedEventArgs.
            if (e.Key == Key.Return && !string.IsNullOrEmpty(addText.Text))
            {
                AddCommonId_Click(sender, e);
            }
        }

        private void IgnoreText_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return && !string.IsNullOrEmpty(ignoreText.Text))
            {
                AddIgnoreIdButton_Click(sender, e);
            }
        }

        private void DeleteSelectedItems(ref ListBox listBox, KeyEventArgs e, bool isUpdate)
        {
            // Recomputing rebuilds the list from analysisIdList, so IDs deleted from idListBox are
            // also taken out of analysisIdList; otherwise they would come back.
            var selectedIds = listBox.SelectedItems.OfType<AnalysisResult>().Select(data => data.id).ToList();
            // The IDs were captured before this call because deleting the items also empties the
            // selection. Utility.DeleteSelectedItems reports whether it removed anything for this
            // key; only then, and only with isUpdate, is the list recomputed.
            if (Utility.DeleteSelectedItems(ref listBox, e) && isUpdate)
            {
                if (listBox == idListBox)
                {
                    analysisIdList.RemoveAll(data => selectedIds.Contains(data.id));
                }
                // No title lookup on delete (isCheckTitle false).
                UpdateAnalysisIdList();
            }
        }

        /// <summary>
        /// 解析するファイルリストに'削除'があったとき
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AnalysisTargetList_KeyDown(object sender, KeyEventArgs e)
        {
            // The target list is not recomputed on delete; the change takes effect at the next
            // analysis.
            DeleteSelectedItems(ref analysisTargetListBox, e, false);
        }

        /// <summary>
        /// 結果のIDリストに'削除'があったとき
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void IdList_KeyDown(object sender, KeyEventArgs e)
        {
            DeleteSelectedItems(ref idListBox, e, true);
        }

        /// <summary>
        /// 共通IDリストに'削除'があったとき
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AddIdList_KeyDown(object sender, KeyEventArgs e)
        {
            DeleteSelectedItems(ref addIdListBox, e, true);
        }

        /// <summary>
        /// 除外IDリストに'削除'があったとき
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void IgnoreIdList_KeyDown(object sender, KeyEventArgs e)
        {
            DeleteSelectedItems(ref ignoreIdListBox, e, true);
        }


        /// <summary>
        /// フォルダをドラッグしてきたときの処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FileDragOver(object sender, DragEventArgs e)
        {
            // Accepts only file-system drops; Copy sets the drag cursor and None refuses the drop.
            e.Handled = e.Data.GetDataPresent(DataFormats.FileDrop);
            e.Effects = e.Handled ? DragDropEffects.Copy : DragDropEffects.None;
        }

        /// <summary>
        /// フォルダをドロップしたときの処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FileDrop(object sender, DragEventArgs e)
        {
            // Each dropped file or folder path passes the same filter as picked paths.
            if (!(e.Data.GetData(DataFormats.FileDrop) is string[] dragPathArray))
                return;

            foreach (var dragPath in dragPathArray)
            {
                AddAnalysisTargetListBoxItem(dragPath);
            }
            // A drop on the list box would otherwise bubble to the panel and add the paths again.
            e.Handled = true;
        }

        /// <summary>
        /// チェックボタンの処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void URLCheckButton_Click(object sender, RoutedEventArgs e)
        {
            // Works on the row that contains the button. It finds the child TextBox named idBox,
            // looks up its title and hides the button, then writes a non-empty title into the
            // sibling titleTextBox and shows it. The title is also stored on the matching
            // analysisIdList entry, so it is saved on close; an ID with no such entry keeps it
            // only in the row.
            if (!(sender is Button senderButton))
                return;

            if (!(senderButton.Parent is StackPanel stackPanel))
                return;

            string title = string.Empty;
            AnalysisResult newData = null;
            foreach (var child in stackPanel.Children)
            {
                if (child is TextBox)
                {
                    TextBox idBox = child as TextBox;
                    if (idBox.Name == "idBox")
                    {
                        title = Utility.CreditTitleOf(idBox.Text);
                        newData = analysisIdList.Find(data => data.id == idBox.Text);

                        // The button is hidden even when the lookup returns an empty title, so
                        // this row offers no second try.
                        senderButton.Visibility = System.Windows.Visibility.Collapsed;
                        break;
                    }
                }
            }

            if (!string.IsNullOrEmpty(title))
            {
                foreach (var child in stackPanel.Children)
                {
                    if (child is TextBox)
                    {
                        TextBox titleBox = child as TextBox;
                        if (titleBox.Name == "titleTextBox")
                        {
                            titleBox.Text = title;
                            if (newData != null)
                            {
                                newData.title = title;
                            }

                            titleBox.Visibility = System.Windows.Visibility.Visible;
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// クレジット作るボタンの処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CreateCreditButton_Click(object sender, RoutedEventArgs e)
        {
            // Builds one line per idListBox item: prefix, ID, then separator and title only when
            // titles are on, then suffix and CRLF. With prefix "[", separator ": ", suffix "]", ID
            // a and title T the line is "[a: T]"; with titles off it is "[a]".
            creditTextBox.Text = string.Empty;
            string separatorText = isCreateWithTitle.IsChecked == true ? creditSeparatorTextBox.Text : string.Empty;
            foreach (AnalysisResult data in idListBox.Items)
            {
                string titleText = string.Empty;
                if (isCreateWithTitle.IsChecked == true)
                {
                    //  無効なIDの場合はクレジットに含めない
                    //  タイトル未取得のIDは無効ではない(タイトルは空で出力する)
                    if (isIgnoreErrorId.IsChecked == true && data.title?.Contains(Utility.errorMessageHeader) == true)
                        continue;

                    // A null title concatenates as an empty string, so an ID with no title still
                    // produces a line.
                    titleText = data.title;
                }

                creditTextBox.Text += creditPrefixTextBox.Text + data.id + separatorText + titleText + creditSuffixTextBox.Text + "\r\n";
            }

            //  作ったクレジットの表示
            creditTab.SelectedIndex = 0;
        }

        private void IsCreateWithTitle_Checked(object sender, RoutedEventArgs e)
        {
        }

        private void IsCreateWithTitle_Unchecked(object sender, RoutedEventArgs e)
        {
            // Ignoring error IDs depends on titles, so turning titles off also clears the ignore
            // box.
            isIgnoreErrorId.IsChecked = false;
        }

        private void IsIgnoreErrorId_Checked(object sender, RoutedEventArgs e)
        {
            // The reverse rule: turning on the ignore box forces titles on, so the two boxes never
            // contradict each other.
            isCreateWithTitle.IsChecked = true;
        }

        private void IsIgnoreErrorId_Unchecked(object sender, RoutedEventArgs e)
        {
        }

        private void IsCreateWithTitle_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Return toggles the box; an indeterminate null value stays null, because negating
                // a null bool? gives null.
                isCreateWithTitle.IsChecked = !isCreateWithTitle.IsChecked;
            }
        }

        private void IsIgnoreErrorId_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                isIgnoreErrorId.IsChecked = !isIgnoreErrorId.IsChecked;
            }
        }

        /// <summary>
        /// その他クレジット作るボタンの処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CreateOtherCreditButton_Click(object sender, RoutedEventArgs e)
        {
            // Writes each paragraph as a heading line between paragraphPrefix and paragraphSuffix.
            // Each content with isWriteContent set follows on its own line, with contentPrefix and
            // otherCreditPrefix before it and otherCreditSuffix and contentSuffix after it. With
            // every affix empty except a separator " - ", paragraph P with content C and detail D
            // gives "P" then "C - D". The heading is written even when none of its contents are.
            otherCreditTextBox.Text = string.Empty;

            //  出力を行う
            foreach (CreditParagraphData.ParagraphData paragraphData in creditParagraphData.paragraphList)
            {
                otherCreditTextBox.Text += paragraphPrefixText.Text + paragraphData.paragraphText + paragraphSuffixText.Text + "\r\n";

                foreach (CreditParagraphData.DataPair contentData in paragraphData.contentList)
                {
                    if (contentData.isWriteContent)
                    {
                        otherCreditTextBox.Text += contentPrefixText.Text + otherCreditPrefixTextBox.Text + contentData.contentText + otherCreditSeparatorTextBox.Text + contentData.detailText + otherCreditSuffixTextBox.Text + contentSuffixText.Text + "\r\n";
                    }
                }
            }
        }

        /// <summary>
        /// The paragraph and its grid are added together so paragraphList and paragraphListBox stay
        /// in the same order; deletion finds a paragraph through its grid.
        /// </summary>
        private void AddParagraphButton_Click(object sender, RoutedEventArgs e)
        {
            CreditParagraphData.ParagraphData newParagraphData = new CreditParagraphData.ParagraphData();
            creditParagraphData.paragraphList.Add(newParagraphData);
            paragraphListBox.Items.Add(newParagraphData.paragraphGrid);
        }

        /// <summary>
        /// Removes the selected rows one at a time until none is selected. Each pass finds the
        /// paragraph whose grid is the first selected row and removes it. The break leaves the
        /// foreach before the changed list is read again. Removing the row then moves SelectedIndex
        /// to the next selected row, or to -1.
        /// </summary>
        private void DeleteParagraphButton_Click(object sender, RoutedEventArgs e)
        {
            if (paragraphListBox.SelectedItems.Count > 0)
            {
                while (paragraphListBox.SelectedIndex > -1)
                {
                    foreach (CreditParagraphData.ParagraphData paragraphData in creditParagraphData.paragraphList)
                    {
                        if (paragraphListBox.Items[paragraphListBox.SelectedIndex] == paragraphData.paragraphGrid)
                        {
                            creditParagraphData.paragraphList.Remove(paragraphData);
                            break;
                        }
                    }
                    paragraphListBox.Items.RemoveAt(paragraphListBox.SelectedIndex);
                }
            }
        }
    }
}
