/*
 * Builds one editable row for a library entry: a check box, a paragraph combo box, the ID, an
 * update button and the last update time, with title and author boxes below. The constructor fills
 * the controls from a LibraryData, and ToLibraryData reads them back into a new one. Each change
 * to the check box or paragraph, and each credit refresh, sends that snapshot to the main window
 * through UpdateList, so the main window's ID list follows the row.
 */
using System;
using System.Buffers;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace NiconicoIDExtractor
{
    internal class LibraryDataStackPanel : StackPanel
    {
        /// <summary>
        /// Items are the key/value pairs of the bound paragraph source; the value is shown and the
        /// key is what is stored as ParagraphId.
        /// </summary>
        public ParagraphComboBox paragraphComboBox = new ParagraphComboBox()
        {
            Width = 60,
            Height = 20,
            SelectedIndex = 0,
            DisplayMemberPath = "Value",
        };
        public TextBox idBox = new TextBox()
        {
            IsReadOnly = true,
            Width = 100,
        };
        private Button updateButton = new Button() { Content = Utility.TitleUpdateText };
        public TextBox titleTextBox = new TextBox() { IsReadOnly = true, };
        public TextBox authorTextBox = new TextBox() { IsReadOnly = true, };
        public TextBox lastTitleUpdateTimeTextBox = new TextBox() { IsReadOnly = true, };
        public CheckBox isOutputCheckBox = new CheckBox()
        {
            IsChecked = true,
        };

        /// <summary>
        /// InitPanel runs first so the combo box is bound and the handlers exist; as a result,
        /// setting IsChecked to false or selecting a different paragraph below already raises
        /// UpdateList.
        /// </summary>
        public LibraryDataStackPanel(LibraryData libraryData, Binding paragraphBinding)
        {
            InitPanel(paragraphBinding);

            idBox.Text = libraryData.Id;

            // isNew is false, so the stored update time set on the next line is kept instead of a
            // fresh stamp.
            SetCredit(libraryData.CreditData, false);

            lastTitleUpdateTimeTextBox.Text = libraryData.LastTitleUpdateTime;
            isOutputCheckBox.IsChecked = libraryData.IsOutput;

            paragraphComboBox.SelectFrom(libraryData.ParagraphId);
        }

        /// <summary>
        /// Shows the title and author; with isNew true it also stamps a fresh update time, as the
        /// update button does.
        /// </summary>
        public void SetCredit(Utility.CreditData creditData, bool isNew)
        {
            titleTextBox.Text = creditData.Text;
            authorTextBox.Text = creditData.Author;

            // 背景色によるエラー通知
            titleTextBox.Background = string.IsNullOrEmpty(creditData.Text) || creditData.Text.Contains(Utility.errorMessageHeader) ? Brushes.Orange : Brushes.White;
            authorTextBox.Background = string.IsNullOrEmpty(creditData.Author) ? Brushes.Orange : Brushes.White;

            if (isNew)
                lastTitleUpdateTimeTextBox.Text = Utility.NewTitleUpdateTime();
        }
        private void InitPanel(Binding paragraphBinding)
        {
            var buttonPanel = new StackPanel() { Orientation = Orientation.Horizontal };

            isOutputCheckBox.Checked += (sender, e) => { UpdateList(); };
            isOutputCheckBox.Unchecked += (sender, e) => { UpdateList(); };

            buttonPanel.Children.Add(isOutputCheckBox);

            paragraphComboBox.SetBinding(ItemsControl.ItemsSourceProperty, paragraphBinding);
            // SelectedItem is null while the bound items are being replaced; ToLibraryData would
            // then unbox null into a KeyValuePair and throw, so those changes are skipped.
            paragraphComboBox.SelectionChanged += (sender, e) =>
            {
                if (paragraphComboBox.SelectedItem != null)
                    UpdateList();
            };

            buttonPanel.Children.Add(paragraphComboBox);
            buttonPanel.Children.Add(idBox);
            // The credit is fetched on the UI thread, so the wait cursor stays until CreditOf
            // returns; the new credit is then pushed to the main window.
            updateButton.Click += (sender, e) =>
            {
                this.Cursor = System.Windows.Input.Cursors.Wait;
                SetCredit(Utility.CreditOf(idBox.Text), true);
                UpdateList();
                this.Cursor = System.Windows.Input.Cursors.Arrow;
            };
            buttonPanel.Children.Add(updateButton);
            buttonPanel.Children.Add(lastTitleUpdateTimeTextBox);

            var titlePanel = new StackPanel() { Orientation = Orientation.Horizontal };
            titlePanel.Children.Add(new Label()
            {
                Content = "タイトル:",
                Margin = new Thickness(0, -2, 0, -2),
            });
            titlePanel.Children.Add(titleTextBox);

            var authorPanel = new StackPanel() { Orientation = Orientation.Horizontal };
            authorPanel.Children.Add(new Label()
            {
                Content = "制作者:",
                Margin = new Thickness(0, -2, 0, -2),
            });
            authorPanel.Children.Add(authorTextBox);


            Children.Add(buttonPanel);
            Children.Add(titlePanel);
            Children.Add(authorPanel);

            Orientation = Orientation.Vertical;
            Margin = new Thickness(0, 2, 0, 5);
        }

        /// <summary>
        /// CreditData uses a nested initializer, which fills the instance LibraryData already holds
        /// rather than assigning a new one; an indeterminate check box counts as not output.
        /// </summary>
        public LibraryData ToLibraryData()
        {
            return new LibraryData()
            {
                Id = idBox.Text,
                CreditData =
                {
                    Text = titleTextBox.Text,
                    Author = authorTextBox.Text,
                },
                ParagraphId = paragraphComboBox.SelectedId(),
                LastTitleUpdateTime = lastTitleUpdateTimeTextBox.Text,
                IsOutput = isOutputCheckBox.IsChecked == true,
            };
        }

        private void UpdateList()
        {
            ((MainWindow)Application.Current.MainWindow).UpdateIdListFrom(ToLibraryData());
        }
    }
}
