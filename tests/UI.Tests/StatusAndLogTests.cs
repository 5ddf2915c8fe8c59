/*
 * Calls the list view column sorter and the log writer directly, with no dialog shown.
 */
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace UI.Tests
{
    public class StatusAndLogTests
    {
        [Fact]
        public void ColumnSorter_SortsByClickedColumn_RowWithoutTheColumnFirst()
        {
            ListViewColumnSorter sorter = new ListViewColumnSorter();
            sorter.SortColumn = 1;
            sorter.Order = SortOrder.Descending;
            ListViewItem a = new ListViewItem(new string[] { "x", "alpha" });
            ListViewItem b = new ListViewItem(new string[] { "y", "Beta" });
            ListViewItem none = new ListViewItem("z");

            // In descending order "Beta" comes before "alpha", which holds only if the comparison
            // ignores case.
            Assert.True(sorter.Compare(b, a) < 0);
            sorter.Order = SortOrder.Ascending;
            // An item that has no column 1 sorts before one that has it.
            Assert.True(sorter.Compare(none, a) < 0);
        }

        [Fact]
        public void Log_MessageWithBracesAndNoArguments_IsWrittenAsIs()
        {
            // The text contains braces but no format arguments are passed; it must still be
            // written literally.
            Utils.Log.log("Load failed: {bad} " + "x");
            string file = Path.Combine(Utils.Utils.getLogRootPath(), Utils.Log.LOG_FILE_NAME);
            Assert.Contains("Load failed: {bad} x", File.ReadAllText(file));
        }
    }
}
