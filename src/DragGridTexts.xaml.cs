/*
 * Builds, according to DataType, a row of free-text boxes and fixed labels laid out in grid
 * columns 0 to 6, alternating text, label, text. ToString walks the columns from right to left and
 * prepends each shown text and the fixed text mapped to each label, so the result follows the
 * on-screen column order. Labels report mouse events through callbacks; when swapping is enabled,
 * a Ctrl+click picks a source label and the next click exchanges the two labels' Grid.Column
 * values. GetSaveText and SetSaveText store and restore label columns and display flags by child
 * position, so Initialize must have added the children in the same order before a restore.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace NiconicoIDExtractor
{
    /// <summary>
    /// DragGridTexts.xaml の相互作用ロジック
    /// </summary>
    public partial class DragGridTexts : UserControl, ITextParser
    {
        /// <summary>
        /// The numeric values are explicit, so the type can be read or written as an integer.
        /// </summary>
        public enum DataType {
            IDAndTitleAndAuthor = 0,
            Paragraph = 1,
            ContentWithDetail = 2,
            ContentAndDetail = 3,
        }

        //  出力順序の入れ替え操作で入力元を保持
        private bool isSwapable = false;
        /// <summary>
        /// Non-null only between the Ctrl+click that selects a source and the next click on any
        /// label.
        /// </summary>
        private DragGridLabel? swapSource = null;

        /// <summary>
        /// Returns the same string as GetSaveText.
        /// </summary>
        public string GetText()
        {
            return this.GetSaveText();
        }
        /// <summary>
        /// Format: each label's column digit in child order, then SEPARATOR, then a 1 or 0 per
        /// child in child order. For an unswapped ID/title/author row this gives "135" + SEPARATOR
        /// + "1111111"; after label1 and label3 swap it gives "531". Each column fits one digit
        /// because columns run 0 to 6.
        /// </summary>
        public string GetSaveText()
        {
            string order = string.Empty;
            string isDisplay = string.Empty;
            foreach (UIElement child in this.grid.Children)
            {
                if (child is DragGridText)
                {
                    var text = child as DragGridText;
                    // Concatenating an int to a string appends "1" or "0".
                    isDisplay += text!.isDisplay ? 1 : 0;
                }
                else if (child is DragGridLabel)
                {
                    var label = child as DragGridLabel;
                    isDisplay += label!.isDisplay ? 1 : 0;
                    order += label.GetValue(Grid.ColumnProperty)?.ToString();
                }
            }

            return order + Utility.SEPARATOR + isDisplay;
        }
        /// <summary>
        /// Empty input, or input that does not split into exactly two parts, leaves the current
        /// layout unchanged.
        /// </summary>
        public void SetSaveText(string saveData)
        {
            if (!string.IsNullOrEmpty(saveData))
            {
                string[] array = saveData.Split(new string[] { Utility.SEPARATOR }, StringSplitOptions.None);
                if (2 == array.Length)
                {
                    int orderCount = 0;
                    int displayCount = 0;
                    // displayCount advances for every child and orderCount only for labels, so the
                    // two parts need at least as many characters as there are children and labels;
                    // otherwise the indexing throws.
                    foreach (UIElement child in this.grid.Children)
                    {
                        if (child is DragGridText)
                        {
                            //  Grid.ColumnはDatagridでも使用しているので保存しない
                            //  入れ替えてもあらかじめ[Label,Text]のペアを作ってしまっているので問題ない模様。
                            (child as DragGridText)!.SwitchDisplay(array[1][displayCount].ToString() == "1");
                        }
                        else if (child is DragGridLabel label)
                        {
                            (child as DragGridLabel)!.SwitchDisplay(array[1][displayCount].ToString() == "1");

                            //  Grid.ColumnはDatagridでも使用しているので一旦退避・復元が必要
                            label.GetValue(Grid.ColumnProperty);
                            // Only labels are moved, so text boxes keep the columns Initialize
                            // gave them, and the saved digit is read as a single character.
                            label.SetValue(Grid.ColumnProperty, int.Parse(array[0][orderCount].ToString()));
                            orderCount++;
                        }
                        displayCount++;
                    }
                };
            }
        }
        public DragGridTexts()
        {
            this.InitializeComponent();
        }

        //  UC初期化、パターン別に生成する項目を変える
        public void Initialize(DataType dataType, string defaultFreeText1, string defaultFreeText2, string defaultFreeText3 = "", string defaultFreeText4 = "")
        {
            string label1Text = string.Empty;
            string label2Text = string.Empty;
            string label3Text = string.Empty;
            // The defaults of 20 and 50 apply to ID/title/author and content/detail; paragraph and
            // content-with-detail widen the boxes to 60 and 120.
            float textWidth = 20;
            float textMaxWidth = 50;


            // Paragraph and ContentWithDetail set only label1Text, so label2 and label3 are
            // collapsed further down.
            switch (dataType)
            {
                case DataType.IDAndTitleAndAuthor:
                    label1Text = "ID";
                    label2Text = "タイトル";
                    label3Text = "制作";
                    isSwapable = true;  //  出力順序の変更を有効化
                    this.grid.ToolTip = $"●[ID,タイトル,製作]のどれかをCtrl+クリックで入れ替え元を選択\n　->別の[ID,タイトル,製作]をクリックで出力順序を入れ替え\n●ダブルクリックするとグレーアウトされて出力しなくなる";
                    break;
                case DataType.Paragraph:
                    label1Text = "段落";
                    textWidth = 60;
                    textMaxWidth = 120;
                    this.grid.ToolTip = $"●ダブルクリックするとグレーアウトされて出力しなくなる";
                    break;
                case DataType.ContentWithDetail:
                    label1Text = "項目と詳細";
                    textWidth = 60;
                    textMaxWidth = 120;
                    this.grid.ToolTip = $"●ダブルクリックするとグレーアウトされて出力しなくなる";
                    break;
                case DataType.ContentAndDetail:
                    label1Text = "項目";
                    label2Text = "詳細";
                    label3Text = "制作";
                    isSwapable = true;  //  出力順序の変更を有効化
                    this.grid.ToolTip = $"●[項目,詳細,製作]のどれかをCtrl+クリックで入れ替え元を選択\n　->別の[ID,タイトル,製作]をクリックで出力順序を入れ替え\n●ダブルクリックするとグレーアウトされて出力しなくなる";
                    break;
            };


            //  先頭>任意文字列->左寄せ
            if (!string.IsNullOrEmpty(label1Text))
            {
                // Column layout: text1 is 0, label1 is 1, text2 is 2, and the code below continues
                // through column 6.
                var text1 = new DragGridText(defaultFreeText1) { MaxWidth = textMaxWidth, Width = textWidth };
                var label1 = new DragGridLabel(DragGridLabel.FixedTextIndex.first, label1Text,
                                        new DragGridLabel.ParentCalledAction(MouseEnterFromChild),
                                        new DragGridLabel.ParentCalledAction(MouseLeaveFromChild),
                                        new DragGridLabel.ParentCalledAction(MouseLeftButtonDownFromChild));
                var text2 = new DragGridText(defaultFreeText2) { MaxWidth = textMaxWidth, Width = textWidth };

                text1.SetValue(Grid.ColumnProperty, 0);
                label1.SetValue(Grid.ColumnProperty, 1);
                text2.SetValue(Grid.ColumnProperty, 2);

                this.grid.Children.Add(text1);
                this.grid.Children.Add(label1);
                this.grid.Children.Add(text2);
            }

            // These four are created and added even when unused; empty label texts only collapse
            // them.
            var label2 = new DragGridLabel(DragGridLabel.FixedTextIndex.second, label2Text,
                                    new DragGridLabel.ParentCalledAction(MouseEnterFromChild),
                                    new DragGridLabel.ParentCalledAction(MouseLeaveFromChild),
                                    new DragGridLabel.ParentCalledAction(MouseLeftButtonDownFromChild));
            // MaxWidth equals textWidth here, so text3 and text4 cannot grow past their initial
            // width, unlike text1 and text2.
            var text3 = new DragGridText(defaultFreeText3) { MaxWidth = textWidth, Width = textWidth };
            var label3 = new DragGridLabel(DragGridLabel.FixedTextIndex.third, label3Text,
                                   new DragGridLabel.ParentCalledAction(MouseEnterFromChild),
                                   new DragGridLabel.ParentCalledAction(MouseLeaveFromChild),
                                   new DragGridLabel.ParentCalledAction(MouseLeftButtonDownFromChild));
            var text4 = new DragGridText(defaultFreeText4) { MaxWidth = textWidth, Width = textWidth };

            label2.SetValue(Grid.ColumnProperty, 3);
            text3.SetValue(Grid.ColumnProperty, 4);
            label3.SetValue(Grid.ColumnProperty, 5);
            text4.SetValue(Grid.ColumnProperty, 6);

            // Collapsing instead of omitting keeps every column filled, which ToString's
            // per-column lookup depends on.
            if (string.IsNullOrEmpty(label2Text))
            {
                label2.Visibility = Visibility.Collapsed;
                text3.Visibility = Visibility.Collapsed;
            }
            if (string.IsNullOrEmpty(label3Text))
            {
                label3.Visibility = Visibility.Collapsed;
                text4.Visibility = Visibility.Collapsed;
            }

            grid.Children.Add(label2);
            grid.Children.Add(text3);
            grid.Children.Add(label3);
            grid.Children.Add(text4);
        }

        //  入力欄と引数を結合して文字列を生成。
        //  引数が文字列なのは、出力タイミングが異なるから(保存時は可変、タイトルと作者はPS起動時に確定する)
        public string ToString(string fixedText1, string fixedText2 = "", string fixedText3 = "")
        {
            string result = string.Empty;

            // Set when a label's fixed text is empty and the skip option is on; it drops the next
            // text box visited, which is the one to the label's left.
            bool isNextSkip = false;
            // Reads the option from the application's main window, which must be a MainWindow for
            // the cast to succeed.
            var skipInfixOption = ((MainWindow)Application.Current.MainWindow).IsSkipInfix;

            // Prepends the fixed text, or adds nothing and marks the left-hand text box for
            // skipping.
            Action<string> AddFixedTextIfIsNotEmpty = fixedText =>
            {
                if (skipInfixOption && string.IsNullOrEmpty(fixedText))
                {
                    isNextSkip = true;
                    return;
                }

                result = fixedText + result;
            };

            //  ソートした突合結果をもとに接頭語->入力文字列となるように連結する
            //  しかし、任意文字列はスキップ設定のケースもある
            for (var i = this.grid.Children.Count - 1; 0 <= i; i--)
            {
                UIElement? elem =this.grid.Children.Cast<UIElement>().First(e => Grid.GetColumn(e) == i);
                if (elem is DragGridText)
                {
                    var text = elem as DragGridText;
                    if (text!.isDisplay && !isNextSkip)
                    {
                        result = text.GetText() + result;
                    }

                    // Reset after every text box, added or not, so one empty fixed text drops only
                    // one box.
                    isNextSkip = false;
                }
                else if (elem is DragGridLabel)
                {
                    var label = elem as DragGridLabel;
                    // Grayed-out or collapsed labels add nothing and do not set the skip flag.
                    if (!label!.isDisplay || label.Visibility == Visibility.Collapsed)
                    {
                        continue;
                    }

                    switch (label.fixedTextIndex)
                    {
                        case DragGridLabel.FixedTextIndex.first:
                            AddFixedTextIfIsNotEmpty(fixedText1);
                            break;
                        case DragGridLabel.FixedTextIndex.second:
                            AddFixedTextIfIsNotEmpty(fixedText2);
                            break;
                        case DragGridLabel.FixedTextIndex.third:
                            AddFixedTextIfIsNotEmpty(fixedText3);
                            break;
                        default:
                            break;
                    }
                }
            }

            return result;
        }

        //  画面上から任意文字列を取得するメソッド。任意文字列にアクセスのはここだけ。…だったのだがパラグラフ入力で必要になったのでpublic化した。
        public DragGridText? GetDragGridText(int index)
        {
            // The index is a child position, not a column. Children are added as text1, label1,
            // text2, label2, text3, label3, text4, so a full row has its text boxes at 0, 2, 4 and
            // 6; a label index returns null.
            return this.grid.Children[index] as DragGridText;
        }

        //  入替操作中のマウスオーバーでは黄緑色を付ける
        public void MouseEnterFromChild(DragGridLabel label)
        {
            // Highlights only while a swap is pending, and never the source label itself.
            if(this.swapSource is not null && this.swapSource != label)
            {
                label.Background = Brushes.GreenYellow;
            }
        }
        //  マウスオーバーを解除したらグレーアウトしていれば薄灰色、それ以外は薄黄色に戻す
        public void MouseLeaveFromChild(DragGridLabel label)
        {
            // The source keeps its dark blue while it is selected.
            if (this.swapSource != label){
                label.Background = label.isDisplay ? Brushes.LemonChiffon : Brushes.LightGray;
            }
        }

        //  Ctrlが押された状態でClickされた場合は濃青色を付けてから入替操作を始める。
        //  入替操作をしていた場合は、選択元と選択先で値が異なっていれば値を入れ替える。
        //  また、背景色をグレー/黄色にして操作状態を解除する
        public void MouseLeftButtonDownFromChild(DragGridLabel label)
        {
            if (this.swapSource is not null)
            {
                // Clicking the source again cancels the swap and restores its color.
                if(this.swapSource == label)
                {
                    this.swapSource.Background = this.swapSource.isDisplay ? Brushes.LemonChiffon : Brushes.LightGray;
                    this.swapSource = null;
                    return;
                }

                // Exchanges the two Grid.Column values. Because ToString reads by column, this
                // moves where each label's fixed text appears while the text boxes stay put. For
                // example, label1 at 1 and label3 at 5 become 5 and 1, so the third fixed text is
                // emitted first.
                var sourceColumn = this.swapSource.GetValue(Grid.ColumnProperty);
                var sclickColumn = label.GetValue(Grid.ColumnProperty);
                this.swapSource!.SetValue(Grid.ColumnProperty, sclickColumn);
                label.SetValue(Grid.ColumnProperty, sourceColumn);

                // Only the source is recolored here; the target's highlight is cleared by
                // MouseLeaveFromChild when the pointer leaves it.
                this.swapSource.Background = this.swapSource.isDisplay ? Brushes.LemonChiffon : Brushes.LightGray;

                this.swapSource = null;

                return;
            }

            // A click without Ctrl, or in a layout that is not swappable, does nothing.
            if (this.isSwapable 
                && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
            {
                this.swapSource = label;
                this.swapSource.Background = Brushes.DarkBlue;
            }
        }
    }
}
