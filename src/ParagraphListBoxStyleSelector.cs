/*
 * Returns paragraphStyle for paragraph rows and contentStyle for every other item, including null.
 */
using System.Windows;
using System.Windows.Controls;

namespace NiconicoIDExtractor
{
    public class ParagraphListBoxStyleSelector : StyleSelector
    {
        public Style paragraphStyle { get; set; }
        public Style contentStyle { get; set; }

        public override Style SelectStyle(object item, DependencyObject container)
        {
            if (item is not CreditParagraphData.ParagraphRow) {
                return contentStyle;
            }

            return paragraphStyle;
        }
    }
}
