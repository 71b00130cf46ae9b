using System.Windows.Controls;

namespace WixInstallBAControls
{
    /// <summary>
    /// The setup screens' button.
    /// </summary>
    public class RoundedButton : Button
    {
    }
}
