/*
 * A combo box of string key/value pairs that is read and selected by key.
 */
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;

namespace NiconicoIDExtractor
{
    public class ParagraphComboBox : ComboBox
    {
        /// <summary>
        /// Keeps the selection by key across a refresh of the bound items; if the key is gone, the
        /// first item is selected.
        /// </summary>
        public void RefreshView()
        {
            var currentParagraphId = SelectedId();
            Items.Refresh();
            bool isFind = false;
            foreach (KeyValuePair<string, string> pair in (ItemCollection)Items)
            {
                if (currentParagraphId == pair.Key)
                {
                    this.SelectedItem = pair;
                    isFind = true;
                    break;
                }
            }
            if (!isFind)
                this.SelectedIndex = 0;
        }

        /// <summary>
        /// An unknown key leaves the selection as it is.
        /// </summary>
        public void SelectFrom(string paragraphKey)
        {
            if (paragraphKey != SelectedId())
                foreach (KeyValuePair<string, string> item in (ItemCollection)Items)
                {
                    if (paragraphKey == item.Key)
                    {
                        this.SelectedItem = item;
                        break;
                    }
                }
        }
        /// <summary>
        /// Unboxes the selected pair, so this throws when nothing is selected.
        /// </summary>
        public string SelectedId()
        {
            return ((KeyValuePair<string, string>)this.SelectedItem).Key;
        }
    }
}
