// STAND-IN for WiX's exception type, with only the members this project uses: the numbered
// error it carries, read by callers as Error.Id. The bundle extractor stand-in throws it.
using System;

namespace WixToolset.Data
{
    /// <summary>
    /// A numbered WiX error and its text.
    /// </summary>
    public class WixError
    {
        public WixError(int id, string text)
        {
            Id = id;
            Text = text;
        }

        public int Id { get; }
        public string Text { get; }

        public override string ToString() => $"WIX{Id:D4}: {Text}";
    }

    public class WixException : Exception
    {
        public WixException(WixError error, Exception innerException = null)
            : base(error.ToString(), innerException)
        {
            Error = error;
        }

        public WixError Error { get; }
    }
}
