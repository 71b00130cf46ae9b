/*
 * A templated WPF control with no behaviour of its own. The static constructor points its default
 * style key at its own type, so a theme style for that type supplies all visuals. SpinnerColor is
 * a bindable brush with no default value, so it is null until set.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace WixInstallBAControls
{
    public class CircularLoadingIndicator : Control
    {
        public static readonly DependencyProperty SpinnerColorProperty = DependencyProperty.Register(nameof(SpinnerColor), typeof(Brush), typeof(CircularLoadingIndicator), new PropertyMetadata());

        static CircularLoadingIndicator()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(CircularLoadingIndicator), new FrameworkPropertyMetadata(typeof(CircularLoadingIndicator)));
        }

        public Brush SpinnerColor { get => (Brush)GetValue(SpinnerColorProperty); set => SetValue(SpinnerColorProperty, value); }
    }
}
