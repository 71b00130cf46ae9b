/*
 * Declares enums that name visual variants for instructional text, status labels, and rounded
 * buttons, check boxes and radio buttons.
 */
using System.Windows;
using System.Windows.Controls;

namespace WixInstallBAControls
{
    public enum InstructionalTextType
    {
        /// <summary>
        /// First member, value zero, so unset fields of this type default to it.
        /// </summary>
        Default,
        Large,
        Table,
    }

    public enum InstructionalLabelType
    {
        Default,
        Success,
        Warning,
        Failure,
    }

    public enum RoundedButtonType
    {
        Primary,
        Secondary,
        System
    }

    public enum RoundedCheckBoxType
    {
        Default
    }

    public enum RoundedRadioButtonType
    {
        Default
    }

}
