// STAND-IN for the Windows Installer record, with only the member this project calls: the
// field a query's ? is bound to (see Database.ExecuteStringQuery).
namespace WixToolset.Dtf.WindowsInstaller
{
    public class Record
    {
        public Record(params object[] fields)
        {
            Fields = fields;
        }

        internal object[] Fields { get; }
    }
}
