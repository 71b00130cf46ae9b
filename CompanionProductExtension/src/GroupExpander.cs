/*
 * A ContentControl whose look comes from a default style keyed on its own type, not from
 * ContentControl's. It exposes a set of string dependency properties for the template to bind to:
 * header and subheader text, More and Less labels, two helper texts each with a visibility value,
 * and the content, tooltip, enabled state, cursor and visibility of a configure element. There is
 * no logic beyond registration. Every property defaults to an empty string, and all of them are
 * typed as string, including the visibility, enabled and cursor ones.
 */
using System.Windows;
using System.Windows.Controls;

namespace CompanionProductExtension
{
	/// <summary>
	/// Custom control to expand/collapse list of items.
	/// </summary>
	public class GroupExpander : ContentControl
	{
		/// <summary>
		/// Overriding DefaultStyleKey makes WPF look up a style whose key is typeof(GroupExpander).
		/// Without it the control would take ContentControl's style, and no template would show
		/// these properties.
		/// </summary>
		static GroupExpander()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(GroupExpander), new FrameworkPropertyMetadata(typeof(GroupExpander)));
		}

		#region Dependency Properties

		/// <summary>
		/// Each property is registered once per type in a static field. The CLR wrapper only
		/// forwards to GetValue and SetValue, and bindings, styles and templates set the value
		/// through the dependency property system without calling the wrapper, so any logic added
		/// to a setter would be skipped; put it in metadata callbacks instead.
		/// </summary>
		public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register(nameof(Header), typeof(string), typeof(GroupExpander), new PropertyMetadata(string.Empty));
		public string Header
		{
			get { return (string)GetValue(HeaderProperty); }
			set { SetValue(HeaderProperty, value); }
		}

		public static readonly DependencyProperty SubHeaderProperty = DependencyProperty.Register(nameof(SubHeader), typeof(string), typeof(GroupExpander), new PropertyMetadata(string.Empty));
		public string SubHeader
		{
			get { return (string)GetValue(SubHeaderProperty); }
			set { SetValue(SubHeaderProperty, value); }
		}

		public static readonly DependencyProperty MoreProperty = DependencyProperty.Register(nameof(More), typeof(string), typeof(GroupExpander), new PropertyMetadata(string.Empty));
		public string More
		{
			get { return (string)GetValue(MoreProperty); }
			set { SetValue(MoreProperty, value); }
		}

		public static readonly DependencyProperty LessProperty = DependencyProperty.Register(nameof(Less), typeof(string), typeof(GroupExpander), new PropertyMetadata(string.Empty));
		public string Less
		{
			get { return (string)GetValue(LessProperty); }
			set { SetValue(LessProperty, value); }
		}

		public static readonly DependencyProperty Helper1Property = DependencyProperty.Register(nameof(Helper1), typeof(string), typeof(GroupExpander), new PropertyMetadata(string.Empty));
		public string Helper1
		{
			get { return (string)GetValue(Helper1Property); }
			set { SetValue(Helper1Property, value); }
		}

		/// <summary>
		/// Held as a string rather than a Visibility, so the value stays text until whatever
		/// consumes it converts it.
		/// </summary>
		public static readonly DependencyProperty Helper1VisibilityProperty = DependencyProperty.Register(nameof(Helper1Visibility), typeof(string), typeof(GroupExpander), new PropertyMetadata(string.Empty));
		public string Helper1Visibility
		{
			get { return (string)GetValue(Helper1VisibilityProperty); }
			set { SetValue(Helper1VisibilityProperty, value); }
		}

		public static readonly DependencyProperty Helper2Property = DependencyProperty.Register(nameof(Helper2), typeof(string), typeof(GroupExpander), new PropertyMetadata(string.Empty));
		public string Helper2
		{
			get { return (string)GetValue(Helper2Property); }
			set { SetValue(Helper2Property, value); }
		}

		public static readonly DependencyProperty Helper2VisibilityProperty = DependencyProperty.Register(nameof(Helper2Visibility), typeof(string), typeof(GroupExpander), new PropertyMetadata(string.Empty));
		public string Helper2Visibility
		{
			get { return (string)GetValue(Helper2VisibilityProperty); }
			set { SetValue(Helper2VisibilityProperty, value); }
		}

		/// <summary>
		/// The five Configure properties describe a single element of the template, and each is set
		/// independently of the others.
		/// </summary>
		public static readonly DependencyProperty ConfigureContentProperty = DependencyProperty.Register(nameof(ConfigureContent), typeof(string), typeof(GroupExpander), new PropertyMetadata(string.Empty));
		public string ConfigureContent
		{
			get { return (string)GetValue(ConfigureContentProperty); }
			set { SetValue(ConfigureContentProperty, value); }
		}

		public static readonly DependencyProperty ConfigureToolTipProperty = DependencyProperty.Register(nameof(ConfigureToolTip), typeof(string), typeof(GroupExpander), new PropertyMetadata(string.Empty));
		public string ConfigureToolTip
		{
			get { return (string)GetValue(ConfigureToolTipProperty); }
			set { SetValue(ConfigureToolTipProperty, value); }
		}

		/// <summary>
		/// Typed as string like the rest, so its empty default is text, not a Boolean value.
		/// </summary>
		public static readonly DependencyProperty ConfigureIsEnabledProperty = DependencyProperty.Register(nameof(ConfigureIsEnabled), typeof(string), typeof(GroupExpander), new PropertyMetadata(string.Empty));
		public string ConfigureIsEnabled
		{
			get { return (string)GetValue(ConfigureIsEnabledProperty); }
			set { SetValue(ConfigureIsEnabledProperty, value); }
		}

		public static readonly DependencyProperty ConfigureCursorProperty = DependencyProperty.Register(nameof(ConfigureCursor), typeof(string), typeof(GroupExpander), new PropertyMetadata(string.Empty));
		public string ConfigureCursor
		{
			get { return (string)GetValue(ConfigureCursorProperty); }
			set { SetValue(ConfigureCursorProperty, value); }
		}

		public static readonly DependencyProperty ConfigureVisibilityProperty = DependencyProperty.Register(nameof(ConfigureVisibility), typeof(string), typeof(GroupExpander), new PropertyMetadata(string.Empty));
		public string ConfigureVisibility
		{
			get { return (string)GetValue(ConfigureVisibilityProperty); }
			set { SetValue(ConfigureVisibilityProperty, value); }
		}

		#endregion
	}
}
