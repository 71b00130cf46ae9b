using System.Windows.Controls;

namespace EllipsePathControl
{
    /// <summary>
    /// The text box of a path, which the browse button fills.
    /// </summary>
    public class TextBoxWithEllipsis : TextBox
    {
    }
}
