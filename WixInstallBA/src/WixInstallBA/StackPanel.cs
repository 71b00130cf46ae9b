using System.Windows;
using System.Windows.Controls;

namespace WixInstallBA
{
    /// <summary>
    /// Extension class to support stack panel child spacing
    /// </summary>
    public static class StackPanel
    {
        /// <summary>
        /// ItemSpacing property registration
        /// </summary>
        public static readonly DependencyProperty ItemSpacingProperty = DependencyProperty.RegisterAttached(
            "ItemSpacing",
            typeof(double),
            typeof(StackPanel),
            new PropertyMetadata(0.0, new PropertyChangedCallback(StackPanel.OnItemSpacingChanged)));

        /// <summary>
        /// Set the item spacing property value
        /// </summary>
        /// <param name="element">Element to set property value to</param>
        /// <param name="value">Property value</param>
        public static void SetItemSpacing(DependencyObject element, double value)
        {
            element.SetValue(ItemSpacingProperty, value);
        }

        /// <summary>
        /// Get the item spacing value from element
        /// </summary>
        /// <param name="element">Element to set property value to</param>
        /// <returns>Item spacing</returns>
        public static double GetItemSpacing(DependencyObject element)
        {
            return (double)element.GetValue(ItemSpacingProperty);
        }

        private static void OnItemSpacingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The attached property has an effect only on WPF StackPanel instances; on other
            // elements it is stored but ignored.
            if (d is System.Windows.Controls.StackPanel panel)
            {
                // Margins are applied on Loaded because children may not exist yet when the
                // attached value is set; each change of the value adds another handler, and a
                // later handler overwrites earlier margins.
                panel.Loaded += (_, __) =>
                {
                    var spacing = (double)e.NewValue;
                    // The first child gets no margin and each later child is offset from its
                    // predecessor, so spacing 8 with three children gives offsets 0, 8 and 8 along
                    // the orientation.
                    for (int i = 0, count = panel.Children.Count; i < count; i++)
                    {
                        if (panel.Orientation == System.Windows.Controls.Orientation.Vertical)
                        {
                            ((FrameworkElement)panel.Children[i]).Margin = i == 0 ? new Thickness(0) : new Thickness(0, spacing, 0, 0);
                        }
                        else
                        {
                            ((FrameworkElement)panel.Children[i]).Margin = i == 0 ? new Thickness(0) : new Thickness(spacing, 0, 0, 0);
                        }
                    }
                };
            }
        }
    }
}
