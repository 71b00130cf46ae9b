using System;
using System.Windows.Markup;

namespace WixInstallBA
{
    /// <summary>
    /// XAML markup extension to support bundle expansion
    /// </summary>
    [MarkupExtensionReturnType(typeof(string))]
    public class ExpandSetupVariables : MarkupExtension
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ExpandSetupVariables"/> class.
        /// </summary>
        public ExpandSetupVariables()
        {
            this.FormattedString = string.Empty;
        }

        /// <summary>
        /// Gets or sets the string format
        /// </summary>
        [ConstructorArgument("FormattedString")]
        public string FormattedString { get; set; }

        /// <summary>
        /// Gets or sets the value used when no expansion takes place
        /// </summary>
        [ConstructorArgument("FallBackValue")]
        public string FallBackValue { get; set; }

        /// <summary>
        /// Provide the expanded variable
        /// </summary>
        /// <param name="serviceProvider">service provider</param>
        /// <returns>Expanded text if variable is present, else fall back value</returns>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            try
            {
                var expandedString = WixInstallBA.SetupModel.ExpandStringVariables(this.FormattedString);
                // The expanded text is used when the expansion changed the text and left some;
                // otherwise FallBackValue is returned, which may be null.
                return !string.IsNullOrEmpty(expandedString) && expandedString != this.FormattedString ? expandedString : this.FallBackValue;
            }
            catch
            {
                // If expansion throws, the unexpanded format string is shown instead of the
                // fallback.
                return this.FormattedString;
            }
        }
    }
}
