// Stand-in for DevExpress XtraGrid menu (commercial WinForms controls, not available): a grid
// view's popup menu. A derived menu fills Items in CreateItems; Show lists them in a WinForms
// context menu, and a click on an enabled item reaches OnMenuItemClick.
using System;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Utils.Menu;
using DevExpress.XtraGrid.Views.Grid;

namespace DevExpress.XtraGrid.Menu
{
    public class GridViewMenu
    {
        private GridView m_view;
        private Utils.ItemCollection<DXMenuItem> m_items = new Utils.ItemCollection<DXMenuItem>();
        private ContextMenuStrip m_strip;

        public GridViewMenu(GridView view)
        {
            m_view = view;
        }

        public Utils.ItemCollection<DXMenuItem> Items { get { return m_items; } }

        protected virtual void CreateItems() { }

        protected virtual void OnMenuItemClick(object sender, EventArgs e) { }

        // 新建的菜单项不可用, 由 CreateItems 按需启用
        protected DXMenuItem CreateMenuItem(string caption, Image image, object tag, bool beginGroup)
        {
            DXMenuItem item = new DXMenuItem(caption);
            item.Image = image;
            item.Tag = tag;
            item.BeginGroup = beginGroup;
            item.Enabled = false;
            item.Click += new EventHandler(OnMenuItemClick);
            return item;
        }

        // pt: 视图所在 GridControl 中的坐标
        public void Show(Point pt)
        {
            CreateItems();
            if (m_strip == null)
                m_strip = new ContextMenuStrip();
            m_strip.Items.Clear();
            foreach (DXMenuItem item in m_items)
            {
                if (item.BeginGroup && m_strip.Items.Count > 0)
                    m_strip.Items.Add(new ToolStripSeparator());
                ToolStripMenuItem mi = new ToolStripMenuItem(item.Caption, item.Image);
                mi.Enabled = item.Enabled;
                DXMenuItem target = item;
                mi.Click += delegate { target.DoClick(); };
                m_strip.Items.Add(mi);
            }
            m_strip.Show(m_view.GridControl, pt);
        }
    }
}
