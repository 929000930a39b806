using System.Windows.Forms;

namespace CustomControls
{
    /// <summary>
    /// Extends a ListView; keeps the list view it was made for.
    /// </summary>
    public class ListViewExtender
    {
        private readonly ListView listView;

        public ListViewExtender(ListView listView)
        {
            this.listView = listView;
        }
    }
}
