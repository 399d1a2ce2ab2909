/*
 * Shows one extracted ID together with its credit (title and author), an output check box, a
 * paragraph selector and a button that looks the credit up again through Utility.CreditOf. The
 * constructor builds the controls first, then reads its data string in one of three ways: an older
 * format tagged with header markers, a newer format joined by Utility.SEPARATOR, or a bare ID.
 * When an ID has no title after that, the constructor takes the credit from
 * MainWindow.LibraryDataOf if that entry is newer, or looks it up when asked to. Every user change
 * on the panel calls MainWindow.UpdateLibraryDataFrom(this), and SetVisiblity keeps the colours
 * and the button in step with whether the credit is valid.
 */
using System;
using System.Linq;
using System.Media;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

using System.Net.Http;

using System.Windows.Interop;
using Utility = NiconicoIDExtractor.Utility;


using System.Text.Json;
using Fare;
using System.Windows.Threading;


namespace NiconicoIDExtractor
{
    public class AnalysisResultStackPanel : StackPanel, ITextParser
    {
        /// <summary>
        /// Its items come from the paragraph binding set in InitPanel, and DisplayMemberPath shows
        /// each item's Value property.
        /// </summary>
        public ParagraphComboBox paragraphComboBox = new ParagraphComboBox()
        {
            Width = 60, Height = 20,
            SelectedIndex = 0,
            DisplayMemberPath = "Value",
            ToolTip = "追加情報タブに登録している段落から\n外部クレジットでの出力先を選択できます",
        };

        /// <summary>
        /// A data string holding ID_HEADER is read as a saved entry; any other string is taken as a
        /// bare ID.
        /// </summary>
        public static readonly string ID_HEADER = "<niconico_id>";
        public static readonly string TITLE_HEADER = "<niconico_title>";
        public static readonly string AUTHOR_HEADER = "<niconico_author>";
        public static readonly string FROM_ANALYSIS_HEADER = "<from_analysis>";

        public static readonly string DEFAULT_COMBO_BOX_ID = "----";
        public static readonly string DEFAULT_COMBO_BOX_CONTENT = "-";

        /// <summary>
        /// Set only from saved data in the constructor, so it stays false for a bare ID.
        /// </summary>
        public bool fromAnalysis { get; set; }

        public CheckBox isOutputCheckBox = new CheckBox()
        {
            IsChecked = true,
            Margin = new Thickness(0, 1.5f, 2, 0),
        };

        public TextBox idBox = new TextBox
        {
            IsReadOnly = true,
            Width = 100
        };
        Button urlCheckButton = new Button()
        {
            Content = Utility.URLCheckDefaultText,
        };
        public TextBox titleTextBox = new TextBox()
        {
            IsReadOnly = true
        };
        public TextBox authorTextBox = new TextBox()
        {
            IsReadOnly = true
        };

        /// <summary>
        /// Holds a time string from Utility.NewTitleUpdateTime or from saved data; the constructor
        /// parses it with DateTime.Parse to decide whether library data replaces the restored
        /// credit, and null means library data always wins.
        /// </summary>
        public string lastUpdate { get; set; }

        /// <summary>
        /// Both the display text and the save text are just the ID.
        /// </summary>
        string ITextParser.GetText() => idBox.Text;
        string ITextParser.GetSaveText() => idBox.Text;

        public void SetCredit(Utility.CreditData creditData)
        {
            titleTextBox.Text = creditData.Text;
            authorTextBox.Text = creditData.Author;
            SetVisiblity();
        }

        /// <summary>
        /// A title counts as invalid when it is empty or holds Utility.errorMessageHeader, and an
        /// author counts as invalid only when empty; if either is invalid the re-check button is
        /// shown, e.g. a good title with an empty author shows the button and turns only the author
        /// box orange.
        /// </summary>
        public void SetVisiblity()
        {
            var isInvalidTitle = string.IsNullOrEmpty(titleTextBox.Text) || titleTextBox.Text.Contains(Utility.errorMessageHeader);
            var isInvalidAuthor = string.IsNullOrEmpty(authorTextBox.Text);

            urlCheckButton.Visibility = (isInvalidTitle || isInvalidAuthor) ?
                Visibility.Visible : Visibility.Collapsed;

            titleTextBox.Background = isInvalidTitle ? Brushes.Orange : Brushes.White;
            authorTextBox.Background = isInvalidAuthor ? Brushes.Orange : Brushes.White;
        }

        static ComboBoxItem DefaultComboBoxItem() => new ComboBoxItem() { Content = DEFAULT_COMBO_BOX_CONTENT };

        /// <summary>
        /// The constructor runs this before it reads the data, so the handlers are already attached
        /// when saved values are applied; setting IsChecked to false from save data therefore fires
        /// Unchecked and calls UpdateLibraryDataFrom.
        /// </summary>
        private void InitPanel(Binding paragraphBinding)
        {
            var idStackPanel = new StackPanel() { Orientation = Orientation.Horizontal };

            isOutputCheckBox.Checked += (object sender, RoutedEventArgs e) => { (Application.Current.MainWindow as MainWindow).UpdateLibraryDataFrom(this); };
            isOutputCheckBox.Unchecked += (object sender, RoutedEventArgs e) => { (Application.Current.MainWindow as MainWindow).UpdateLibraryDataFrom(this); };

            idStackPanel.Children.Add(isOutputCheckBox);

            paragraphComboBox.SetBinding(ItemsControl.ItemsSourceProperty, paragraphBinding);
            // A selection that becomes null is ignored, so clearing the combo box does not push an
            // update.
            paragraphComboBox.SelectionChanged += (object sender, SelectionChangedEventArgs e) => { if (paragraphComboBox.SelectedItem != null) (Application.Current.MainWindow as MainWindow).UpdateLibraryDataFrom(this); };

            idStackPanel.Children.Add(paragraphComboBox);
            idStackPanel.Children.Add(idBox);

            urlCheckButton.Click += (object sender, RoutedEventArgs e) =>
            {
                // The lookup runs on the UI thread, so the wait cursor shows until it returns and
                // the arrow is set back.
                this.Cursor = Cursors.Wait;

                SetCredit(Utility.CreditOf(idBox.Text));

                // The fresh timestamp is stored before the update is pushed, so the library entry
                // records when this credit was fetched.
                this.lastUpdate = Utility.NewTitleUpdateTime();
                (Application.Current.MainWindow as MainWindow).UpdateLibraryDataFrom(this);
                this.Cursor = Cursors.Arrow;
            };
            idStackPanel.Children.Add(urlCheckButton);

            var titleStackPanel = new StackPanel() { Orientation = Orientation.Horizontal };
            titleStackPanel.Children.Add(new Label() { Content = "タイトル:", Margin = new Thickness(0, -2, 0, -2) });
            titleStackPanel.Children.Add(titleTextBox);

            var authorStackPanel = new StackPanel() { Orientation = Orientation.Horizontal };
            authorStackPanel.Children.Add(new Label() { Content = "制作者:", Margin = new Thickness(0, -2, 0, -2) });
            authorStackPanel.Children.Add(authorTextBox);

            this.Children.Add(idStackPanel);
            this.Children.Add(titleStackPanel);
            this.Children.Add(authorStackPanel);
            this.Orientation = Orientation.Vertical;
        }

        public AnalysisResultStackPanel(string data, bool checkTitle, Binding paragraphBinding, bool fromSaveData = false)
        {
            InitPanel(paragraphBinding);
            if (data.Contains(ID_HEADER))
            {
                // Older layout: ID, TITLE_HEADER, title, an optional AUTHOR_HEADER and author,
                // PARAGRAPH_ID_HEADER and paragraph id, then an optional FROM_ANALYSIS_HEADER and
                // bool.
                if (data.Contains(TITLE_HEADER)) // if you use old save data
                {
                    var idAndTileAndAuthorSplitted = Utility.SplitDataOf(data, TITLE_HEADER);
                    if (idAndTileAndAuthorSplitted.Length > 0)
                    {
                        idBox.Text = idAndTileAndAuthorSplitted[0].Replace(ID_HEADER, string.Empty);

                        var tileAndAuthorAndFromAnalysisSplitted = Utility.SplitDataOf(idAndTileAndAuthorSplitted[1], CreditParagraphData.PARAGRAPH_ID_HEADER);
                        // If the paragraph header does not split the rest into exactly two parts,
                        // the whole rest stays as the title with no author or paragraph.
                        var title = idAndTileAndAuthorSplitted[1];
                        var author = string.Empty;
                        var paragraphId = string.Empty;
                        if (tileAndAuthorAndFromAnalysisSplitted.Length == 2)
                        {
                            if(tileAndAuthorAndFromAnalysisSplitted[0].Contains(AUTHOR_HEADER))
                            {
                                var titleAndAuthorSplitted = Utility.SplitDataOf(tileAndAuthorAndFromAnalysisSplitted[0], AUTHOR_HEADER);
                                // When the author marker does not give exactly two parts, the
                                // whole part before the paragraph header is kept as the title.
                                title = titleAndAuthorSplitted.Length == 2 ? titleAndAuthorSplitted[0] : tileAndAuthorAndFromAnalysisSplitted[0];
                                if (titleAndAuthorSplitted.Length == 2)
                                {
                                    author = titleAndAuthorSplitted[1];
                                }
                            }
                            else
                            {
                                title = tileAndAuthorAndFromAnalysisSplitted[0];
                            }
                            

                            var paragraphIdAndFromAnalysisSplitted = Utility.SplitDataOf(tileAndAuthorAndFromAnalysisSplitted[1], FROM_ANALYSIS_HEADER);

                            // The paragraph id defaults to everything after its header and is
                            // narrowed only when the from-analysis marker splits it in two.
                            paragraphId = tileAndAuthorAndFromAnalysisSplitted[1];
                            if (paragraphIdAndFromAnalysisSplitted.Length == 2)
                            {
                                paragraphId = paragraphIdAndFromAnalysisSplitted[0];
                                // bool.Parse accepts only "True" or "False" (any case) and throws
                                // a FormatException on anything else.
                                fromAnalysis = bool.Parse(paragraphIdAndFromAnalysisSplitted[1]);
                            }
                            
                        }

                        SetCredit(new Utility.CreditData() { Text = title, Author = author});
                        if (!string.IsNullOrEmpty(paragraphId))
                        {
                            paragraphComboBox.SelectFrom(paragraphId);
                        }
                    }
                }
                else 
                {
                    // Newer layout, in field order: ID, title, author, paragraph id, fromAnalysis,
                    // lastUpdate, isOutput. For example
                    // "<niconico_id>X{SEP}T{SEP}A{SEP}P{SEP}True" splits into five parts, giving
                    // ID X, title T, author A, paragraph P and fromAnalysis true.
                    string[] splitTexts = { Utility.SEPARATOR };
                    var savedData = data.Split(splitTexts, StringSplitOptions.None);
                    idBox.Text = savedData[0].Replace(ID_HEADER, string.Empty);

                    string title = savedData[1];
                    string author = string.Empty;
                    string paragraphId = string.Empty;
                    // With two to four fields only the title is used; the author, paragraph and
                    // flags keep their defaults.
                    if (savedData.Length == 5)
                    {
                        author = savedData[2];
                        paragraphId = savedData[3];
                        fromAnalysis = bool.Parse(savedData[4]);
                    }
                    else if (savedData.Length == 6)
                    {
                        author = savedData[2];
                        paragraphId = savedData[3];
                        fromAnalysis = bool.Parse(savedData[4]);
                        lastUpdate = savedData[5];
                    }
                    else if (savedData.Length >= 7)
                    {
                        author = savedData[2];
                        paragraphId = savedData[3];
                        fromAnalysis = bool.Parse(savedData[4]);
                        lastUpdate = savedData[5];
                        isOutputCheckBox.IsChecked = bool.Parse(savedData[6]);
                    }

                    SetCredit(new Utility.CreditData() { Text = title, Author = author });
                    if (!string.IsNullOrEmpty(paragraphId))
                    {
                        paragraphComboBox.SelectFrom(paragraphId);
                    }
                }
            }
            else
            {
                idBox.Text = data;
            }

            // Runs only when an ID exists and no title was restored, which includes every bare ID.
            if (!string.IsNullOrEmpty(idBox.Text) && string.IsNullOrEmpty(titleTextBox.Text))
            {
                var libraryData = MainWindow.LibraryDataOf(idBox.Text);
                if (libraryData != null && !libraryData.IsInvalidCredit())
                {
                    // Library credit replaces the panel's only when the panel has no timestamp or
                    // the library's time is strictly later, e.g. a saved time of 10:00 against a
                    // library time of 11:00; equal times keep the panel's own values.
                    if (lastUpdate == null || DateTime.Parse(libraryData.LastTitleUpdateTime) > DateTime.Parse(lastUpdate))
                    {
                        SetCredit(libraryData.CreditData);
                        isOutputCheckBox.IsChecked = libraryData.IsOutput;
                        paragraphComboBox.SelectFrom(libraryData.ParagraphId);
                    }
                }
                else if (checkTitle && !fromSaveData)
                {
                    SetCredit(Utility.CreditOf(idBox.Text));

                    lastUpdate = Utility.NewTitleUpdateTime();
                    (Application.Current.MainWindow as MainWindow).UpdateLibraryDataFrom(this);
                }
            }

            // Covers the bare-ID paths where SetCredit was never called, so empty boxes turn
            // orange and the button appears.
            SetVisiblity();
        }
    }
}
