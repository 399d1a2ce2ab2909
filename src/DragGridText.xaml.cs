/*
 * A user control that wraps an editable TextBox in a Thumb template, letting the parent read and
 * replace its text. Double-click toggles an include flag and recolors the box. The parent reads
 * isDisplay and GetText when it assembles the output string.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace NiconicoIDExtractor
{
    public partial class DragGridText : UserControl
    {
        /// <summary>
        /// True when this box's text is included in the parent's output.
        /// </summary>
        public bool isDisplay = true;

        public DragGridText(string defaultText)
        {
            this.InitializeComponent();

            // Applies the template first, because the "textBox" part does not exist until the
            // template is applied.
            this.thumb.ApplyTemplate();
            var textBox = (TextBox)this.thumb.Template.FindName("textBox", this.thumb);
            textBox.Text = defaultText;
        }
        public void SetText(string text)
        {
            // Looks the TextBox up in the template on every call rather than caching it.
            var textBox = (TextBox)this.thumb.Template.FindName("textBox", this.thumb);
            textBox.Text = text;
        }
        public string GetText()
        {
            var textBox = (TextBox)this.thumb.Template.FindName("textBox", this.thumb);
            return textBox.Text;
        }

        private void Thumb_DragDelta(object sender, DragDeltaEventArgs e)
        {

        }

        private void Thumb_DragStarted(object sender, DragStartedEventArgs e)
        {

        }

        private void Thumb_DragCompleted(object sender, DragCompletedEventArgs e)
        {
        }

        private void Thumb_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            this.SwitchDisplay(!this.isDisplay);
        }
        public void SwitchDisplay(bool isDisplay)
        {
            this.isDisplay = isDisplay;

            var t = (TextBox)this.thumb.Template.FindName("textBox", this.thumb);
            // Black on lemon chiffon when included, white on light gray when excluded.
            t.Foreground = isDisplay ? Brushes.Black : Brushes.White;
            t.Background = isDisplay ? Brushes.LemonChiffon : Brushes.LightGray;
        }
    }
}
