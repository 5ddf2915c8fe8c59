using System.Collections;
using System.Windows.Forms;

namespace UI
{
    /// <summary>
    /// Sorts the rows of a list view by the text of one column, ignoring case. StatusForm sets
    /// SortColumn and Order when a column header is clicked.
    /// </summary>
    public class ListViewColumnSorter : IComparer
    {
        private int m_iSortColumn;
        private SortOrder m_eOrder;
        private CaseInsensitiveComparer m_oComparer;

        public ListViewColumnSorter()
        {
            m_iSortColumn = 0;
            m_eOrder = SortOrder.None;
            m_oComparer = new CaseInsensitiveComparer();
        }

        public int SortColumn
        {
            get { return m_iSortColumn; }
            set { m_iSortColumn = value; }
        }

        public SortOrder Order
        {
            get { return m_eOrder; }
            set { m_eOrder = value; }
        }

        public int Compare(object x, object y)
        {
            ListViewItem itemX = (ListViewItem)x;
            ListViewItem itemY = (ListViewItem)y;
            // A row with fewer columns sorts as an empty text in the missing column.
            string textX = m_iSortColumn < itemX.SubItems.Count ? itemX.SubItems[m_iSortColumn].Text : "";
            string textY = m_iSortColumn < itemY.SubItems.Count ? itemY.SubItems[m_iSortColumn].Text : "";
            int result = m_oComparer.Compare(textX, textY);

            if (m_eOrder == SortOrder.Ascending)
            {
                return result;
            }
            else if (m_eOrder == SortOrder.Descending)
            {
                return -result;
            }
            return 0;
        }
    }
}
