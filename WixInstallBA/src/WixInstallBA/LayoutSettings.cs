using System.Collections.Generic;

namespace WixInstallBA
{
    /// <summary>
    /// The layout file (Setup.lyt), read with XmlSerializer by Util.LoadLayoutSettings: the pages
    /// the window loads, the page sequence of each launch action, the secondary sequences of the
    /// companion products, the properties the command line and import may override, the feature
    /// tree, and the extension assemblies the application loads.
    /// </summary>
    public class LayoutSettings
    {
        public List<Dialog> Pages { get; set; } = new List<Dialog>();
        public List<UISequence> UISequences { get; set; } = new List<UISequence>();
        public List<SecondarySequence> SecondarySequences { get; set; } = new List<SecondarySequence>();
        public List<Property> Properties { get; set; } = new List<Property>();
        public List<FeatureNodeLayout> Features { get; set; } = new List<FeatureNodeLayout>();
        /// <summary>
        /// Assembly file names in the extracted temp folder, like Dialog.Source.
        /// </summary>
        public List<string> Extensions { get; set; } = new List<string>();
    }

    /// <summary>
    /// A page: the Grid named Name in the XAML component Xaml of the assembly Source. It is
    /// shown only when Condition is empty or true, and skipped in the default sequence when
    /// IsAdvanced is "yes".
    /// </summary>
    public class Dialog
    {
        public string Name { get; set; }
        public string Source { get; set; }
        public string Xaml { get; set; }
        public string Condition { get; set; }
        public string IsAdvanced { get; set; } = "no";
    }

    /// <summary>
    /// Sequence is a comma list of page Grid names; Action is a LaunchAction name.
    /// </summary>
    public class UISequence
    {
        public string Action { get; set; }
        public string Sequence { get; set; }
    }

    /// <summary>
    /// The pages of a companion product, named by Action and inserted into the UI sequence.
    /// </summary>
    public class SecondarySequence
    {
        public string Action { get; set; }
        public string Sequence { get; set; }
    }

    public class Property
    {
        public string Id { get; set; }
        public string Value { get; set; }
    }

    /// <summary>
    /// A feature of the tree; Display, Optional and Selected hold "yes" or "no". A feature whose
    /// Id names a package and that has a ReferenceId is a prerequisite-service package.
    /// </summary>
    public class FeatureNodeLayout
    {
        public string Id { get; set; }
        public string ReferenceId { get; set; }
        public string Display { get; set; } = "yes";
        public string Optional { get; set; } = "no";
        public string Selected { get; set; } = "yes";
        public List<FeatureNodeLayout> Features { get; set; } = new List<FeatureNodeLayout>();
    }
}
