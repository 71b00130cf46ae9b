using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace WixInstallBA
{
    /// <summary>
    /// The item index -> Brush converter. Allows to set preferred brushes for even and odd item containers.
    /// </summary>
    public class IndexToBrushConverter : IMultiValueConverter
    {
        /// <summary>
        /// The item container brush for even items.
        /// </summary>
        public Brush EvenBrush { get; set; }

        /// <summary>
        /// The item container brush for odd items.
        /// </summary>
        public Brush OddBrush { get; set; }

        /// <summary>
        /// Returns the brush for the given item based on its position.
        /// </summary>
        /// <param name="values">The item and its items control</param>
        /// <param name="targetType">The target type</param>
        /// <param name="parameter">Not used</param>
        /// <param name="culture">Not used</param>
        /// <returns>brush for the item</returns>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            var itemContainer = values[0];
            var itemsControl = values[1] as ItemsControl;
            // Both bound values must be present and the second must be an ItemsControl; otherwise
            // the converter returns UnsetValue.
            if (itemContainer == null || itemsControl == null)
            {
                return DependencyProperty.UnsetValue;
            }
            var index = -1;
            // Companion products are numbered among the visible ones only, so hidden items do not
            // break the alternating pattern.
            var cpvm = itemContainer as CompanionProductViewModel;
            if (cpvm != null)
            {
                index = itemsControl.Items.OfType<CompanionProductViewModel>().Where(i => i.IsVisible).ToList().IndexOf(cpvm);
            }
            else
            {
                index = itemsControl.Items.IndexOf(itemContainer);
            }
            // An item not found in the list gets no brush, and the binding falls back to its
            // default.
            if (index < 0)
            {
                return DependencyProperty.UnsetValue;
            }
            // Zero-based index: the first item uses EvenBrush, the second OddBrush.
            if (index % 2 != 0)
            {
                return this.OddBrush;
            }
            return this.EvenBrush;
        }

        /// <summary>
        /// Not supported.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
