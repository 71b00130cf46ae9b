using System.Data;
using System.Linq;
using HtmlAgilityPack;
using Xunit;

namespace WixInstallBA.Tests
{
    public class KbCheckTests
    {
        /// <summary>
        /// The page's KBList table: a header row, then per row the Windows version, in round or
        /// square brackets with the revision (UBR) as its fourth part, and the updates it needs.
        /// </summary>
        [Fact]
        public void TheKbTableGivesVersionRevisionAndUpdatesPerRow()
        {
            var page = new HtmlDocument();
            page.LoadHtml("<html><body><table id=\"KBList\"><tr><th>Windows</th><th>Updates</th></tr>" +
                "<tr><td>Windows 10 22H2 (10.0.19045.2130)</td><td>KB5011KB5012</td></tr>" +
                "<tr><td>Windows Server [10.0]</td><td>KB5020</td></tr></table></body></html>");

            DataTable table = new KbCheck().ParseTable(page.GetElementbyId("KBList"));

            Assert.Equal(new[] { "||", "10.0.19045|2130|KB5011 KB5012", "10.0||KB5020" }, table.Rows.Cast<DataRow>().Select(r => string.Join("|", r.ItemArray)));
        }
    }
}
