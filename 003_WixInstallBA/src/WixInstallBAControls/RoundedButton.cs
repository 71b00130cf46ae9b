using System.Windows;
using System.Windows.Controls;

namespace WixInstallBAControls
{
    /// <summary>
    /// The setup screens' button; ButtonType picks its style variant.
    /// </summary>
    public class RoundedButton : Button
    {
        public static readonly DependencyProperty ButtonTypeProperty = DependencyProperty.Register(nameof(ButtonType), typeof(RoundedButtonType), typeof(RoundedButton), new PropertyMetadata(RoundedButtonType.Primary));

        public RoundedButtonType ButtonType { get => (RoundedButtonType)GetValue(ButtonTypeProperty); set => SetValue(ButtonTypeProperty, value); }
    }
}
