/*
 * Parses marked-up credit text into paragraphs, each holding a heading and a list of
 * content/detail pairs with a write flag, and builds WPF editors for them. AddParagraphData fills
 * paragraphList one call at a time. Each pair and each paragraph builds its grid on first access
 * and caches it. Text box and check box handlers write edits straight back into the data objects,
 * so the properties return what the user typed. The paragraph grid's buttons add and remove pairs
 * in contentList and in the list box together, which keeps the two in the same order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace NiconicoIDExtractor
{
    class CreditParagraphData
    {
        public static readonly string PARAGRAPH_HEADER = "<paragraph_header>";
        public static readonly string CONTENT_HEADER = "<content_header>";
        public static readonly string DETAIL_HEADER = "<detail_header>";
        public static readonly string PARAGRAPH_ID_HEADER = "<paragraph_id_header>";

        /// <summary>
        /// Paragraphs appear in the order AddParagraphData received them; null or empty input adds
        /// nothing.
        /// </summary>
        public List<ParagraphData> paragraphList = new List<ParagraphData>();

        public void AddParagraphData(string baseText)
        {
            if (String.IsNullOrEmpty(baseText) == false)
            {
                var headerParagrahArray = new string[] { CONTENT_HEADER };
                var headerDetailArray = new string[] { DETAIL_HEADER };

                var paragraphData = new ParagraphData();

                // Example:
                // "Cast<content_header>1Role<detail_header>Name<content_header>0A<detail_header>B"
                // splits into "Cast", "1Role<detail_header>Name" and "0A<detail_header>B". That
                // gives heading "Cast" and two pairs, the first written and the second not. Text
                // with no content marker yields a paragraph with no pairs.
                var detailArray = baseText.Split(headerParagrahArray, StringSplitOptions.None);

                paragraphData.paragraphText = detailArray[0];

                for (var i = 1; i < detailArray.Length; i++)
                {
                    // The first character of each piece is the write flag, and only "1" means
                    // true. The rest of the piece must hold a detail marker because index 1 is
                    // read unconditionally, and an empty piece makes Substring(1) throw. Text
                    // after a second detail marker in the same piece is dropped.
                    var parseDetailArray = detailArray[i].Substring(1).Split(headerDetailArray, StringSplitOptions.None);

                    var dataPair = new DataPair()
                    {
                        isWriteContent = (detailArray[i].Substring(0, 1) == "1"),
                        contentText = parseDetailArray[0],
                        detailText = parseDetailArray[1]
                    };

                    paragraphData.contentList.Add(dataPair);
                }

                this.paragraphList.Add(paragraphData);
            }
        }

        /// <summary>
        /// One content/detail entry. isWrite starts true, so pairs added from the paragraph grid's
        /// add button begin checked.
        /// </summary>
        public class DataPair
        {
            private Grid grid;

            private bool isWrite = true;
            public bool isWriteContent
            {
                get => this.isWrite;
                set => this.isWrite = value;
            }
            public String contentText { get; set; }
            public String detailText { get; set; }

            /// <summary>
            /// The grid is built once and the same instance is returned on every later get. The
            /// remove handler in ParagraphData finds a pair by comparing a list box item with this
            /// reference, so the cached grid must not be replaced while it is listed. Left to
            /// right, the columns hold the check box, the content text box and the detail text box,
            /// all sized to their content.
            /// </summary>
            public Grid contentGrid
            {
                get
                {
                    if (this.grid == null)
                    {
                        this.grid = new Grid();

                        var leftDef = new ColumnDefinition();
                        leftDef.Width = GridLength.Auto;
                        this.grid.ColumnDefinitions.Add(leftDef);
                        var centerDef = new ColumnDefinition();
                        centerDef.Width = GridLength.Auto;
                        this.grid.ColumnDefinitions.Add(centerDef);
                        var rigtDef = new ColumnDefinition();
                        rigtDef.Width = GridLength.Auto;
                        this.grid.ColumnDefinitions.Add(rigtDef);

                        var checkBox = new CheckBox();
                        checkBox.IsChecked = this.isWriteContent;
                        checkBox.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                        checkBox.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                        // A null or indeterminate check state counts as false, because only
                        // IsChecked == true sets the flag.
                        checkBox.Click += new RoutedEventHandler((sender, e) =>
                        {
                            var isCheck = (sender as CheckBox).IsChecked;
                            this.isWriteContent = isCheck == true;
                        });
                        checkBox.Margin = new Thickness(10, 0, 0, 0);
                        checkBox.SetValue(Grid.ColumnProperty, 0);
                        this.grid.Children.Add(checkBox);

                        var placeHolderText = new TextBox();
                        placeHolderText.Name = "contentText";
                        placeHolderText.Text = this.contentText;
                        // Each edit copies the text back, so contentText follows the box from then
                        // on.
                        placeHolderText.TextChanged += new TextChangedEventHandler((sender, e) =>
                        {
                            this.contentText = (sender as TextBox).Text;
                        });
                        placeHolderText.MinWidth = 130;
                        placeHolderText.Margin = new Thickness(1);
                        placeHolderText.SetValue(Grid.ColumnProperty, 1);
                        this.grid.Children.Add(placeHolderText);

                        var detailText = new TextBox();
                        detailText.Name = "detailText";
                        detailText.Text = this.detailText;
                        detailText.TextChanged += new TextChangedEventHandler((sender, e) =>
                        {
                            this.detailText = (sender as TextBox).Text;
                        });
                        detailText.MinWidth = 140;
                        detailText.Margin = new Thickness(1);
                        detailText.SetValue(Grid.ColumnProperty, 2);
                        detailText.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
                        this.grid.Children.Add(detailText);
                    }

                    return this.grid;
                }
            }
        }

        /// <summary>
        /// contentList is the data that outlives a rebuild of paragraphGrid; the list box only
        /// shows each pair's cached grid.
        /// </summary>
        public class ParagraphData
        {
            private Grid grid;

            public String paragraphText { get; set; }

            public List<CreditParagraphData.DataPair> contentList = new List<DataPair>();
            /// <summary>
            /// Row 0 holds the heading box and the add and remove buttons in auto-sized columns.
            /// Row 1 holds the list box named "contentListBox", which the button handlers find by
            /// that name among this grid's children.
            /// </summary>
            public Grid paragraphGrid
            {
                get
                {
                    if (this.grid == null)
                    {
                        this.grid = new Grid();

                        var topDef = new RowDefinition();
                        this.grid.RowDefinitions.Add(topDef);
                        var botDef = new RowDefinition();
                        this.grid.RowDefinitions.Add(botDef);

                        var gridInTop = new Grid();

                        var leftDef = new ColumnDefinition();
                        leftDef.Width = GridLength.Auto;
                        gridInTop.ColumnDefinitions.Add(leftDef);
                        var centerDef = new ColumnDefinition();
                        centerDef.Width = GridLength.Auto;
                        gridInTop.ColumnDefinitions.Add(centerDef);
                        var rigtDef = new ColumnDefinition();
                        rigtDef.Width = GridLength.Auto;
                        gridInTop.ColumnDefinitions.Add(rigtDef);

                        var typeText = new TextBox();
                        typeText.Name = "paragraphText";
                        typeText.Text = this.paragraphText;
                        // Edits to the heading box go straight into paragraphText.
                        typeText.TextChanged += new TextChangedEventHandler((sender, e) =>
                        {
                            this.paragraphText = (sender as TextBox).Text;
                        });

                        typeText.Width = 150;
                        typeText.Margin = new Thickness(1);
                        typeText.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                        typeText.SetValue(Grid.ColumnProperty, 0);
                        gridInTop.Children.Add(typeText);

                        var addContentListButton = new Button();
                        addContentListButton.Content = "＋";
                        addContentListButton.Width = 18;
                        addContentListButton.Height = 18;
                        addContentListButton.FontSize = 10;
                        addContentListButton.Margin = new Thickness(5, 0, 5, 0);
                        addContentListButton.Click += new RoutedEventHandler((sender, e) =>
                        {
                            // The new pair is empty and checked. It enters contentList before its
                            // grid is added to the list box, so both stay aligned.
                            var dataPair = new DataPair();
                            this.contentList.Add(dataPair);

                            // this.paragraphGrid returns the cached grid here, because the handler
                            // can only fire after that grid was built.
                            foreach (var child in this.paragraphGrid.Children)
                            {
                                if (child is ListBox)
                                {
                                    var box = child as ListBox;
                                    if (box != null && box.Name == "contentListBox")
                                    {
                                        box.Items.Add(dataPair.contentGrid);
                                        break;
                                    }
                                }
                            }
                        });
                        addContentListButton.SetValue(Grid.ColumnProperty, 1);
                        gridInTop.Children.Add(addContentListButton);

                        var removeContentListButton = new Button();
                        removeContentListButton.Content = "－";
                        removeContentListButton.Width = 18;
                        removeContentListButton.Height = 18;
                        removeContentListButton.FontSize = 10;
                        removeContentListButton.Click += new RoutedEventHandler((sender, e) =>
                        {
                            foreach (var child in this.paragraphGrid.Children)
                            {
                                if (child is ListBox)
                                {
                                    var box = child as ListBox;
                                    if (box != null && box.Name == "contentListBox")
                                    {
                                        if (box.SelectedItems.Count <= 0) break;

                                        // SelectedIndex gives the first selected item. Removing
                                        // that item moves SelectedIndex to the next selected item
                                        // or to -1, so the loop deletes every selected entry. With
                                        // nothing selected, the check above leaves at once.
                                        while (box.SelectedIndex > -1)
                                        {
                                            // Pairs are matched by reference against each pair's
                                            // cached grid. The break is needed because removing
                                            // from contentList during the foreach would make the
                                            // next enumeration step throw.
                                            foreach (var data in this.contentList)
                                            {
                                                if (box.Items[box.SelectedIndex] == data.contentGrid)
                                                {
                                                    this.contentList.Remove(data);
                                                    break;
                                                }
                                            }
                                            // The item is removed from the list box even when no
                                            // pair matched, so the loop still advances.
                                            box.Items.RemoveAt(box.SelectedIndex);
                                        }
                                        break;
                                    }
                                }
                            }
                        });
                        removeContentListButton.SetValue(Grid.ColumnProperty, 2);
                        gridInTop.Children.Add(removeContentListButton);

                        gridInTop.SetValue(Grid.RowProperty, 0);

                        this.grid.Children.Add(gridInTop);

                        var contentListBox = new ListBox();
                        contentListBox.Name = "contentListBox";

                        // Existing pairs, such as those parsed by AddParagraphData, appear in list
                        // order. Each pair adds its cached grid, which stays in this list box
                        // until the setter clears it.
                        if (this.contentList.Count() > 0)
                        {
                            foreach (var data in this.contentList)
                            {
                                contentListBox.Items.Add(data.contentGrid);
                            }
                        }

                        contentListBox.SetValue(Grid.RowProperty, 1);

                        this.grid.Children.Add(contentListBox);
                    }

                    return grid;
                }
                // Assigning null discards the cached grid, so the next get rebuilds it from
                // contentList. The old list box lets go of the cached entry grids first, because an
                // element can belong to only one list box.
                set
                {
                    if (this.grid != null)
                    {
                        foreach (var child in this.grid.Children)
                        {
                            if (child is ListBox box) box.Items.Clear();
                        }
                    }
                    this.grid = value;
                }
            }

        }
    }
}
