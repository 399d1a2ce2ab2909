/*
 * A user control that shows a fixed label inside a Thumb template. Double-clicking it toggles
 * whether the label is included in the output, and the label is recolored to match. Mouse enter,
 * mouse leave and left-button-down pass the control itself to callbacks supplied by the parent.
 * The parent uses these callbacks to highlight labels and swap their output order, and reads
 * fixedTextIndex to decide which fixed text the label stands for.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace NiconicoIDExtractor
{
    public partial class DragGridLabel : UserControl
    {
        /// <summary>
        /// Tells the parent which fixed-text argument this label maps to: first, second or third.
        /// </summary>
        public FixedTextIndex fixedTextIndex;
        /// <summary>
        /// True when the label's fixed text should go into the output; double-click flips it
        /// through SwitchDisplay.
        /// </summary>
        public bool isDisplay = true;
        //  裏で呼ばれ出力順序の入れ替えに使用
        private ParentCalledAction mouseEnterAction;
        private ParentCalledAction mouseLeaveAction;
        /// <summary>
        /// Invoked on left button down over the label, so the parent can pick or complete a swap
        /// with this control.
        /// </summary>
        private ParentCalledAction swapSelectAction;

        public DragGridLabel(FixedTextIndex fixedTextIndex, string defaultText, ParentCalledAction mouseEnterAction, ParentCalledAction mouseLeaveAction, ParentCalledAction swapSelectAction)
        {
            this.InitializeComponent();

            this.fixedTextIndex = fixedTextIndex;

            this.mouseEnterAction = mouseEnterAction;
            this.mouseLeaveAction = mouseLeaveAction;
            this.swapSelectAction = swapSelectAction;

            // The template must be applied before FindName, because named template parts such as
            // "label" are not created until then.
            this.thumb.ApplyTemplate();
            var text = (Label)this.thumb.Template.FindName("label", this.thumb);
            text.Content = defaultText;
        }

        public void SetText(string text)
        {
        }
        public string GetText()
        {
            return string.Empty;
        }

        private void Thumb_DragDelta(object sender, DragDeltaEventArgs e)
        {

        }

        private void Thumb_DragStarted(object sender, DragStartedEventArgs e)
        {
            var trans = RenderTransform;
        }

        private void Thumb_DragCompleted(object sender, DragCompletedEventArgs e)
        {
        }

        private void Thumb_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Toggles the flag and the colors together, so the stored state and the look stay in
            // step.
            this.SwitchDisplay(!this.isDisplay);
        }
        public void SwitchDisplay(bool isDisplay)
        {
            // Sets the flag and recolors the inner Label: red on lemon chiffon when included,
            // white on light gray when not.
            this.isDisplay = isDisplay;

            var t = (Label)this.thumb.Template.FindName("label", this.thumb);
            t.Foreground = isDisplay ? Brushes.Red : Brushes.White;
            t.Background = isDisplay ? Brushes.LemonChiffon : Brushes.LightGray;
        }

        private void Thumb_MouseEnter(object sender, MouseEventArgs e)
        {
            // The null-conditional call lets a label built without a callback ignore the event.
            this.mouseEnterAction?.Invoke(this);
        }
        private void Thumb_MouseLeave(object sender, MouseEventArgs e)
        {
            this.mouseLeaveAction?.Invoke(this);
        }

        private void Label_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.swapSelectAction?.Invoke(this);
        }

        /// <summary>
        /// Numbering starts at 1; the parent switches on these names to select its fixed text.
        /// </summary>
        public enum FixedTextIndex
        {
            first = 1,
            second = 2,
            third = 3,

        }
        /// <summary>
        /// Callback shape the parent supplies; it receives the label that raised the event.
        /// </summary>
        public delegate void ParentCalledAction(DragGridLabel label);

    }
}
