/*
 * Registry access flags whose bits combine with bitwise OR into one access mask.
 */
namespace WixInstallBA
{
    public enum Regoptions
    {
        QueryValue = 0x00000001,
        SetValue = 0x00000002,
        CreateSubKey = 0x00000004,
        EnumerateSubKeys = 0x00000008,
        Notify = 0x00000010,
        CreateLink = 0x00000020,
        KeyWow6432Key = 0x00000200,
        KeyWow6464Key = 0x00000100,
        Wow64Res = KeyWow6432Key | KeyWow6464Key,
        Read = 0x20019,
        Write = 0x20006,
        /// <summary>
        /// Equals Read, 0x20019, so the two names are interchangeable.
        /// </summary>
        Execute = 0x20019,
        AllAccess = 0x000F003F,
    }
}
