/*
 * Edits the main window's settings and its ID library list. On opening it restores its saved size
 * and position, builds one LibraryDataStackPanel per entry in MainWindow.IdLibraryList, and copies
 * each option from the main window into its control; the option handlers write straight back as
 * the user changes them. New IDs are looked up and added as rows, and on closing every row is
 * merged back into the library list by ID before the list is sorted.
 */
using System.Windows;
using System.Windows.Controls;
using System.Collections.Specialized;
using System.Collections.Generic;

namespace NiconicoIDExtractor
{
    public partial class OptionWindow
    {
        /// <summary>
        /// Keys written on closing for the window state, size and position; Set replaces any
        /// earlier value for a key.
        /// </summary>
        public NameValueCollection SaveData { get; set; } = new NameValueCollection();
        public static readonly string DEFAULT_COMBO_BOX_CONTENT = "<OTHER_ID_PARAGRAPH_TEXT_HEADER>";



        /// <summary>
        /// One binding to the main window's ParagraphDictionary, shared by every row so all
        /// paragraph combo boxes list the same items.
        /// </summary>
        private System.Windows.Data.Binding paragraphBinding = new System.Windows.Data.Binding("ParagraphDictionary") { Source = ((MainWindow)Application.Current.MainWindow) };
        public OptionWindow()
        {
            InitializeComponent();

            // Seeded with the current bounds; LoadWindowSize receives it by reference and the
            // window takes whatever it leaves there.
            var settingData = new WindowSettingData()
            {
                width = Width,
                height = Height,
                left = Left,
                top = Top,
                isMaximized = WindowState == WindowState.Maximized,
            };
            MainWindow.LoadWindowSize(ref settingData, "optionWindowSize", "optionWindowPos", "optionIsWindowMaximized");
            Width = settingData.width;
            Height = settingData.height;
            Left = settingData.left;
            Top = settingData.top;
            // Maximizing waits for Loaded so the bounds set above are applied to the normal window
            // first.
            if (settingData.isMaximized)
            {
                Loaded += (sender, e) =>
                {
                    WindowState = WindowState.Maximized;
                };
            }

            foreach (var idData in MainWindow.IdLibraryList)
            {
                AddIdLibraryListBox(idData);
            }

            connectCheckBox.IsChecked = ((MainWindow)Application.Current.MainWindow).ExtractWithConnect;
            isIgnoreErrorId.IsChecked = ((MainWindow)Application.Current.MainWindow).IsIgnoreErrorId;

            useOtherCreditTextFormat.IsChecked = ((MainWindow)Application.Current.MainWindow).UseOtherCreditTextFormat;
            isOutputDefaultParagraphId.IsChecked = ((MainWindow)Application.Current.MainWindow).IsOutputDefaultParagraphId;
            otherIdParagraphName.Text = ((MainWindow)Application.Current.MainWindow).OtherIdParagraphName;
            // The handler is attached after the text is filled in, so the initial assignment does
            // not write the same name back to the main window.
            otherIdParagraphName.TextChanged += (sender, e) =>
            {
                ((MainWindow)Application.Current.MainWindow).OtherIdParagraphName = otherIdParagraphName.Text;
            };
            isSkipInfix.IsChecked = ((MainWindow)Application.Current.MainWindow).IsSkipInfix;
        }
        private void OptionWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The maximized flag is read before the state is reset to Normal, so the size and
            // position saved next are those of the normal window, written as text such as
            // "800,600".
            SaveData.Set("optionIsWindowMaximized", (WindowState == WindowState.Maximized).ToString());
            WindowState = WindowState.Normal;
            SaveData.Set("optionWindowSize", Width.ToString() + "," + Height.ToString());
            SaveData.Set("optionWindowPos", Left.ToString() + "," + Top.ToString());


            // Merges each row back by ID: an entry with the same ID is replaced by the row's
            // snapshot, otherwise the snapshot is added.
            foreach (LibraryDataStackPanel item in idLibraryListBox.Items)
            {
                var findIndex = MainWindow.IdLibraryList.FindIndex(x => x.Id == item.idBox.Text);
                if (findIndex != -1)
                {
                    MainWindow.IdLibraryList[findIndex] = item.ToLibraryData();
                }
                else
                {
                    MainWindow.AddIdLibraryList(item.ToLibraryData());
                }
            }
            MainWindow.SortIdLibraryList();
        }
        public void AddIdLibraryListBox(LibraryData data)
        {
            idLibraryListBox.Items.Add(new LibraryDataStackPanel(data, paragraphBinding));
        }

        private void ConnectCheckBox_CheckedChange(object sender, RoutedEventArgs e)
        {
            ((MainWindow)Application.Current.MainWindow).ExtractWithConnect
    = connectCheckBox.IsChecked == true;
        }

        private void IsIgnoreErrorId_Checked(object sender, RoutedEventArgs e)
        {
            ((MainWindow)Application.Current.MainWindow).IsIgnoreErrorId = true;
        }
        private void IsIgnoreErrorId_Unchecked(object sender, RoutedEventArgs e)
        {
            ((MainWindow)Application.Current.MainWindow).IsIgnoreErrorId = false;
        }

        /// <summary>
        /// The Return key flips the check box; IsChecked is nullable, so an indeterminate value
        /// stays null after the negation.
        /// </summary>
        private void IsIgnoreErrorId_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return)
                isIgnoreErrorId.IsChecked = !isIgnoreErrorId.IsChecked;
        }

        private void AddText_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Enter submits like the add button, but only when there is text to check.
            if (e.Key == System.Windows.Input.Key.Return)
            {
                if (!string.IsNullOrEmpty(addText.Text))
                {
                    AddCommonId_Click(sender, e);
                }
            }
        }

        private void AddCommonId_Click(object sender, RoutedEventArgs e)
        {
            // CheckId turns the typed text into the IDs to add; each is skipped if a row with that
            // ID already exists, so repeated or already listed IDs add nothing.
            var ids = Utility.CheckId(addText.Text, 1, 12);
            foreach (var id in ids)
            {
                bool exist = false;
                foreach (LibraryDataStackPanel item in idLibraryListBox.Items)
                {
                    if (item.idBox.Text == id)
                    {
                        exist = true;
                        break;
                    }
                }
                if (!exist)
                {
                    this.Cursor = System.Windows.Input.Cursors.Wait;
                    // Each new ID is looked up one at a time under a wait cursor, and its
                    // LibraryData becomes a new row.
                    var data = MainWindow.UpdateLibraryData(id);
                    AddIdLibraryListBox(data);
                    this.Cursor = System.Windows.Input.Cursors.Arrow;
                }
            }
            addText.Text = string.Empty;

            // Sorting applies to MainWindow.IdLibraryList; the rows in the list box keep their
            // insertion order.
            MainWindow.SortIdLibraryList();
        }

        private void IdLibraryListBox_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            Utility.DeleteSelectedItems(ref idLibraryListBox, e);
        }

        private void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            if (idLibraryListBox.SelectedItems.Count > 0)
            {
                // Removing the selected item drops it from the selection, so SelectedIndex moves
                // to the next selected row and the loop ends at -1 once none remain.
                while (idLibraryListBox.SelectedIndex > -1)
                {
                    var data = ((LibraryDataStackPanel)idLibraryListBox.SelectedItem).ToLibraryData();
                    // Only the first library entry with the row's ID is removed; the break also
                    // leaves the foreach before the changed list is enumerated again, which would
                    // throw.
                    foreach (var item in MainWindow.IdLibraryList)
                    {
                        if (item.Id == data.Id)
                        {
                            MainWindow.IdLibraryList.Remove(item);
                            break;
                        }
                    }
                    idLibraryListBox.Items.RemoveAt(idLibraryListBox.SelectedIndex);
                }
            }
        }



        private void UseOtherCreditTextFormat_Changed(object sender, RoutedEventArgs e)
        {
            ((MainWindow)Application.Current.MainWindow).UseOtherCreditTextFormat
                = useOtherCreditTextFormat.IsChecked == true;
        }

        private void UseOtherCreditTextFormat_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return)
                useOtherCreditTextFormat.IsChecked = !useOtherCreditTextFormat.IsChecked;
        }

        private void IsOutputDefaultParagraphId_Checked(object sender, RoutedEventArgs e)
        {
            ((MainWindow)Application.Current.MainWindow).IsOutputDefaultParagraphId
                = isOutputDefaultParagraphId.IsChecked == true;
        }

        private void IsOutputDefaultParagraphId_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return)
                isOutputDefaultParagraphId.IsChecked = !isOutputDefaultParagraphId.IsChecked;
        }
        private void IsSkipInfix_Checked(object sender, RoutedEventArgs e)
        {
            ((MainWindow)Application.Current.MainWindow).IsSkipInfix
                = isSkipInfix.IsChecked == true;
        }

        private void IsSkipInfix_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return)
                isSkipInfix.IsChecked = !isSkipInfix.IsChecked;
        }
    }
}
