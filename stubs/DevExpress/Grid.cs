// Stand-in for DevExpress XtraGrid (commercial WinForms controls, not available): a grid control
// that shows a DataSet table through its main view (a WinForms DataGridView) and, for one
// expanded master row at a time, that row's children of one relation in a detail view below it.
// Row handles are indices in the view's current DataView.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;

namespace DevExpress.XtraGrid
{
    #region GridControl

    public class GridControl : UserControl, ISupportInitialize
    {
        private BaseView m_mainView;
        private GridView m_focusedView;
        private GridView m_detailView;
        private object m_dataSource;
        private string m_dataMember = "";
        private ItemCollection<BaseView> m_views = new ItemCollection<BaseView>();
        private ItemCollection<RepositoryItem> m_repository = new ItemCollection<RepositoryItem>();
        private GridLevelNode m_levelTree;
        private Dictionary<string, GridView> m_autoViews = new Dictionary<string, GridView>();
        private Panel m_detail = new Panel();
        private ToolStrip m_relations = new ToolStrip();
        private Splitter m_splitter = new Splitter();
        private FlowLayoutPanel m_navigator = new FlowLayoutPanel();

        public GridControl()
        {
            m_levelTree = new GridLevelNode(this, "", null);
            m_relations.Dock = DockStyle.Top;
            m_relations.GripStyle = ToolStripGripStyle.Hidden;
            m_detail.Dock = DockStyle.Bottom;
            m_detail.Controls.Add(m_relations);
            m_splitter.Dock = DockStyle.Bottom;
            m_detail.Visible = m_splitter.Visible = false;
            m_navigator.Dock = DockStyle.Bottom;
            m_navigator.Height = 28;
            m_navigator.Visible = false;
            AddNavButton("+", delegate { GridView v = m_mainView as GridView; if (v != null && v.OptionsBehavior.AllowAddRows != DefaultBoolean.False) v.AddNewRow(); });
            AddNavButton("-", delegate { GridView v = m_mainView as GridView; if (v != null && v.OptionsBehavior.AllowDeleteRows != DefaultBoolean.False) v.DeleteSelectedRows(); });
            // 停靠顺序: 导航条在最下, 其上为明细, 主 View 填满其余部分
            Controls.Add(m_splitter);
            Controls.Add(m_detail);
            Controls.Add(m_navigator);
        }

        #region Properties

        public BaseView MainView
        {
            get { return m_mainView; }
            set
            {
                if (m_mainView == value)
                    return;
                if (m_mainView != null)
                    Controls.Remove(m_mainView.Host);
                m_mainView = value;
                if (value != null)
                {
                    value.GridControl = this;
                    if (!m_views.Contains(value))
                        m_views.Add(value);
                    Controls.Add(value.Host);
                    value.Host.BringToFront();
                }
                Bind();
            }
        }

        // 用户最后操作的 View; 默认为主 View
        public BaseView FocusedView
        {
            get { return m_focusedView != null && (m_focusedView == m_mainView || m_focusedView == m_detailView) ? m_focusedView : m_mainView; }
            set { SetFocusedView(value as GridView); }
        }

        public object DataSource
        {
            get { return m_dataSource; }
            set { m_dataSource = value; Bind(); }
        }

        public string DataMember
        {
            get { return m_dataMember; }
            set { m_dataMember = value ?? ""; Bind(); }
        }

        public ItemCollection<BaseView> ViewCollection { get { return m_views; } }
        public ItemCollection<RepositoryItem> RepositoryItems { get { return m_repository; } }
        public GridLevelNode LevelTree { get { return m_levelTree; } }

        public bool UseEmbeddedNavigator
        {
            get { return m_navigator.Visible; }
            set { m_navigator.Visible = value; }
        }

        #endregion

        #region Binding, detail view

        private void Bind()
        {
            GridView main = m_mainView as GridView;
            if (main == null)
                return;
            DataView dv = null;
            DataSet ds = m_dataSource as DataSet;
            if (ds != null)
            {
                DataTable t = m_dataMember.Length > 0 ? ds.Tables[m_dataMember] : (ds.Tables.Count > 0 ? ds.Tables[0] : null);
                if (t != null)
                    dv = new DataView(t);
            }
            else if (m_dataSource is DataTable)
                dv = new DataView((DataTable)m_dataSource);
            else
                dv = m_dataSource as DataView;
            main.SetData(dv, null, 0);
            ShowDetail(main);
        }

        // 按主 View 的展开行显示 (或隐藏) 明细 View
        internal void ShowDetail(GridView master)
        {
            GridView old = m_detailView;
            bool hadFocus = old != null && old.Host.ContainsFocus;
            bool wasFocused = old != null && m_focusedView == old;
            int handle = master.ExpandedHandle;
            GridView view = null;
            DataRelation rel = null;
            if (handle >= 0)
            {
                rel = master.GetDataRow(handle).Table.ChildRelations[master.ExpandedRelation];
                view = DetailView(rel);
            }
            if (old != null && old != view)
            {
                old.SetData(null, null, 1);
                m_detail.Controls.Remove(old.Host);
            }
            m_detailView = view;
            if (view == null)
            {
                m_detail.Visible = m_splitter.Visible = false;
                if (wasFocused)
                    m_focusedView = master;
                if (hadFocus)
                    master.FocusGrid();
                return;
            }
            if (view != old)
            {
                m_detail.Controls.Add(view.Host);
                view.Host.BringToFront();
            }
            DataView dv = (DataView)master.DataSource;
            view.SetData(dv[handle].CreateChildView(rel), master, 1);

            // 每个子关系一个按钮, 点击切换明细
            m_relations.Items.Clear();
            DataRelationCollection rels = dv.Table.ChildRelations;
            for (int i = 0; i < rels.Count; i++)
            {
                int index = i;
                ToolStripButton b = new ToolStripButton(rels[i].ChildTable.TableName);
                b.Checked = rels[i] == rel;
                b.Click += delegate { master.SetMasterRowExpandedEx(master.ExpandedHandle, index, true); };
                m_relations.Items.Add(b);
            }
            if (!m_detail.Visible)
            {
                m_detail.Height = Math.Max(90, Height / 2);
                m_detail.Visible = m_splitter.Visible = true;
            }
            if (wasFocused)
                SetFocusedView(view);
            if (hadFocus)
                view.FocusGrid();
        }

        // 明细 View: LevelTree 中按关系名 (或子表名) 登记的 View, 否则自动生成
        private GridView DetailView(DataRelation rel)
        {
            foreach (GridLevelNode node in m_levelTree.Nodes)
            {
                if ((node.RelationName == rel.RelationName || node.RelationName == rel.ChildTable.TableName) && node.LevelTemplate is GridView)
                    return (GridView)node.LevelTemplate;
            }
            GridView view;
            if (!m_autoViews.TryGetValue(rel.RelationName, out view))
            {
                view = new GridView();
                view.GridControl = this;
                m_autoViews[rel.RelationName] = view;
            }
            return view;
        }

        internal void SetFocusedView(GridView view)
        {
            if (view == null || (view != m_mainView && view != m_detailView))
                return;
            m_focusedView = view;
            GridView parent = view.ParentView as GridView;
            if (parent != null && parent.ExpandedHandle >= 0)
                parent.FocusedRowHandle = parent.ExpandedHandle;
        }

        #endregion

        #region Events from the views

        internal void RaiseKeyDown(KeyEventArgs e)
        {
            OnKeyDown(e);
        }

        // 鼠标坐标换算为本控件的坐标
        internal void RaiseMouse(Control source, MouseEventArgs e, bool down)
        {
            Point p = PointToClient(source.PointToScreen(e.Location));
            MouseEventArgs args = new MouseEventArgs(e.Button, e.Clicks, p.X, p.Y, e.Delta);
            if (down)
                OnMouseDown(args);
            else
                OnMouseUp(args);
        }

        private void AddNavButton(string text, EventHandler click)
        {
            Button b = new Button();
            b.Text = text;
            b.Size = new Size(28, 22);
            b.Click += click;
            m_navigator.Controls.Add(b);
        }

        #endregion

        public void BeginInit() { }
        public void EndInit() { }
    }

    #endregion

    #region Level tree

    // 明细层次: 主表某个关系对应的 View
    public class GridLevelNode
    {
        private GridLevelNodeCollection m_nodes;

        internal GridLevelNode(GridControl grid, string relationName, BaseView template)
        {
            m_nodes = new GridLevelNodeCollection(grid);
            RelationName = relationName;
            LevelTemplate = template;
        }

        public string RelationName { get; set; }
        public BaseView LevelTemplate { get; set; }
        public GridLevelNodeCollection Nodes { get { return m_nodes; } }
    }

    public class GridLevelNodeCollection : Collection<GridLevelNode>
    {
        private GridControl m_grid;

        internal GridLevelNodeCollection(GridControl grid)
        {
            m_grid = grid;
        }

        public GridLevelNode Add(string relationName, BaseView template)
        {
            GridLevelNode node = new GridLevelNode(m_grid, relationName, template);
            template.GridControl = m_grid;
            Add(node);
            return node;
        }
    }
    #endregion
}

namespace DevExpress.XtraGrid.Views.Base
{
    public enum ScrollVisibility
    {
        Never,
        Auto
    }

    public abstract class BaseView : ISupportInitialize
    {
        protected DataView m_dv;
        protected int m_level;
        protected BaseView m_parent;

        public GridControl GridControl { get; set; }
        public string Name { get; set; }
        public object DataSource { get { return m_dv; } }
        public int DetailLevel { get { return m_level; } }
        public BaseView ParentView { get { return m_parent; } }

        public abstract void RefreshData();
        internal abstract Control Host { get; }

        public void BeginInit() { }
        public void EndInit() { }
    }
}
