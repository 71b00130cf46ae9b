/*
 * A templated WPF control that places four collections of elements into panels named in its
 * template: header, main, warning text and action buttons. When the template is applied, each
 * named panel is cleared and refilled from its collection. The first item gets a zero margin, and
 * later items get the section spacing unless they already have a local margin. The collections are
 * read only at that point; no change handler is attached here, so items added later appear only
 * when the template is applied again.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace WixInstallBALayouts
{
    public class SetupPanelLayout : Control
    {
        /// <summary>
        /// A 12-unit left margin between action buttons after the first.
        /// </summary>
        public static readonly DependencyProperty ActionButtonsSpacingProperty = DependencyProperty.Register(nameof(ActionButtonsSpacing), typeof(Thickness), typeof(SetupPanelLayout), new PropertyMetadata(new Thickness(12, 0, 0, 0)));
        /// <summary>
        /// A 12-unit top margin between main content items after the first.
        /// </summary>
        public static readonly DependencyProperty MainSpacingProperty = DependencyProperty.Register(nameof(MainSpacing), typeof(Thickness), typeof(SetupPanelLayout), new PropertyMetadata(new Thickness(0, 12, 0, 0)));

        static SetupPanelLayout()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SetupPanelLayout), new FrameworkPropertyMetadata(typeof(SetupPanelLayout)));
        }

        public Thickness ActionButtonsSpacing { get => (Thickness)GetValue(ActionButtonsSpacingProperty); set => SetValue(ActionButtonsSpacingProperty, value); }
        public Thickness MainSpacing { get => (Thickness)GetValue(MainSpacingProperty); set => SetValue(MainSpacingProperty, value); }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Header and warning text pass default(Thickness), so their items after the first also
            // get a zero margin.
            AddChildrenToPanel("LayoutHeaderHost", HeaderContent, default);
            AddChildrenToPanel("LayoutMainHost", MainContent, MainSpacing);
            AddChildrenToPanel("LayoutWarningTextHost", WarningTextContent, default);
            AddChildrenToPanel("LayoutActionButtonsHost", ActionButtonsContent, ActionButtonsSpacing);
        }

        private void AddChildrenToPanel(string panelName, ObservableCollection<UIElement> content, Thickness spacing)
        {
            // A template without the named part, or with a part that is not a Panel, leaves that
            // section empty without error.
            if (GetTemplateChild(panelName) is Panel panel)
            {
                // Clearing first means applying the template again to the same panel does not add
                // the items twice.
                panel.Children.Clear();
                for (int i = 0; i < content.Count; i++)
                {
                    UIElement item = content[i];
                    // Only items without a local margin are changed. With ActionButtonsSpacing
                    // (12,0,0,0), three buttons get 0, then 12 left, then 12 left. The margin set
                    // here becomes local, so later applications leave it unchanged.
                    if (item is FrameworkElement element && element.ReadLocalValue(FrameworkElement.MarginProperty) == DependencyProperty.UnsetValue)
                    {
                        element.Margin = i == 0 ? new Thickness(0) : spacing;
                    }
                    panel.Children.Add(item);
                }
            }
        }

        public ObservableCollection<UIElement> HeaderContent { get; } = new ObservableCollection<UIElement>();
        public ObservableCollection<UIElement> MainContent { get; } = new ObservableCollection<UIElement>();
        public ObservableCollection<UIElement> WarningTextContent { get; } = new ObservableCollection<UIElement>();
        public ObservableCollection<UIElement> ActionButtonsContent { get; } = new ObservableCollection<UIElement>();
    }
}
