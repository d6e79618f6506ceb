// Stand-in for DevExpress XtraGrid views and columns (commercial WinForms controls, not
// available): a grid view lists the rows of its DataView in a WinForms DataGridView with the
// columns added to it, edits them in place, and answers focus, selection and master-row calls.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;

namespace DevExpress.XtraGrid.Views.Grid
{
    #region Options

    public class GridOptionsBehavior
    {
        public DefaultBoolean AllowAddRows { get; set; } = DefaultBoolean.Default;
        public DefaultBoolean AllowDeleteRows { get; set; } = DefaultBoolean.Default;
    }

    public class GridOptionsSelection
    {
        public bool MultiSelect { get; set; }
    }

    public class GridOptionsCustomization
    {
        public bool AllowColumnMoving { get; set; } = true;
        public bool AllowFilter { get; set; } = true;
        public bool AllowGroup { get; set; } = true;
    }

    public class GridOptionsMenu
    {
        public bool EnableColumnMenu { get; set; }
        public bool EnableFooterMenu { get; set; }
        public bool EnableGroupPanelMenu { get; set; }
        public bool ShowGroupSortSummaryItems { get; set; }
    }

    #endregion

    public class GridView : BaseView
    {
        #region Fields

        private ItemCollection<GridColumn> m_columns = new ItemCollection<GridColumn>();
        private GridOptionsBehavior m_behavior = new GridOptionsBehavior();
        private GridOptionsSelection m_selection = new GridOptionsSelection();
        private GridOptionsCustomization m_customization = new GridOptionsCustomization();
        private GridOptionsMenu m_menu = new GridOptionsMenu();
        private string m_groupPanelText = "";
        private ViewGrid m_grid;
        private Panel m_host;
        private Label m_caption;
        private int m_focused = -1;
        private List<int> m_sel = new List<int>();       // 表格尚未生成行时的选择
        private DataRow m_expanded;
        private int m_expandedRel;

        #endregion

        public GridView()
        {
            m_columns.m_changed = ColumnsChanged;
        }

        #region Properties

        public ItemCollection<GridColumn> Columns { get { return m_columns; } }
        public GridOptionsBehavior OptionsBehavior { get { return m_behavior; } }
        public GridOptionsSelection OptionsSelection { get { return m_selection; } }
        public GridOptionsCustomization OptionsCustomization { get { return m_customization; } }
        public GridOptionsMenu OptionsMenu { get { return m_menu; } }
        public ScrollVisibility VertScrollVisibility { get; set; }

        // 显示在表格上方的标题
        public string GroupPanelText
        {
            get { return m_groupPanelText; }
            set
            {
                m_groupPanelText = value ?? "";
                if (m_caption != null)
                {
                    m_caption.Text = m_groupPanelText;
                    m_caption.Visible = m_groupPanelText.Length > 0;
                }
            }
        }

        internal int RowCount { get { return m_dv == null ? 0 : m_dv.Count; } }

        public int FocusedRowHandle
        {
            get
            {
                if (Live && m_grid.CurrentCellAddress.Y >= 0)
                    return m_grid.CurrentCellAddress.Y;
                return Math.Min(m_focused, RowCount - 1);
            }
            set
            {
                if (value < 0 || value >= RowCount)
                    return;
                m_focused = value;
                m_sel.Clear();
                m_sel.Add(value);
                if (Live)
                {
                    foreach (DataGridViewColumn c in m_grid.Columns)
                    {
                        if (c.Visible)
                        {
                            m_grid.CurrentCell = m_grid.Rows[value].Cells[c.Index];
                            break;
                        }
                    }
                }
            }
        }

        // 表格已为 DataView 的每一行生成了行
        private bool Live
        {
            get { return m_grid != null && m_dv != null && m_grid.DataSource == m_dv && m_grid.RowCount == m_dv.Count; }
        }

        internal int ExpandedHandle { get { return HandleOf(m_expanded); } }
        internal int ExpandedRelation { get { return m_expandedRel; } }

        #endregion

        #region Rows

        public DataRow GetDataRow(int rowHandle)
        {
            return rowHandle >= 0 && rowHandle < RowCount ? m_dv[rowHandle].Row : null;
        }

        public DataRow GetFocusedDataRow()
        {
            return GetDataRow(FocusedRowHandle);
        }

        // 未选中任何行时, 焦点行即选中行
        public int[] GetSelectedRows()
        {
            List<int> list = new List<int>();
            if (Live)
            {
                foreach (DataGridViewRow r in m_grid.SelectedRows)
                {
                    list.Add(r.Index);
                }
            }
            else
            {
                foreach (int h in m_sel)
                {
                    if (h < RowCount)
                        list.Add(h);
                }
            }
            if (list.Count == 0 && FocusedRowHandle >= 0)
                list.Add(FocusedRowHandle);
            list.Sort();
            return list.ToArray();
        }

        // 单选时即移动焦点
        public void SelectRow(int rowHandle)
        {
            if (rowHandle < 0 || rowHandle >= RowCount)
                return;
            if (!m_selection.MultiSelect)
                FocusedRowHandle = rowHandle;
            else if (Live)
                m_grid.Rows[rowHandle].Selected = true;
            else if (!m_sel.Contains(rowHandle))
                m_sel.Add(rowHandle);
        }

        public void DeleteSelectedRows()
        {
            List<DataRow> rows = new List<DataRow>();
            foreach (int h in GetSelectedRows())
            {
                rows.Add(GetDataRow(h));
            }
            m_sel.Clear();
            foreach (DataRow r in rows)
            {
                r.Delete();
            }
        }

        public override void RefreshData()
        {
            if (m_grid != null)
                m_grid.Invalidate();
        }

        internal void AddNewRow()
        {
            if (m_dv == null)
                return;
            DataRowView r = m_dv.AddNew();
            r.EndEdit();
            FocusedRowHandle = HandleOf(r.Row);
            FocusGrid();
        }

        private int HandleOf(DataRow row)
        {
            for (int i = 0; row != null && i < RowCount; i++)
            {
                if (m_dv[i].Row == row)
                    return i;
            }
            return -1;
        }

        #endregion

        #region Master-detail

        public bool GetMasterRowExpanded(int rowHandle)
        {
            return m_expanded != null && GetDataRow(rowHandle) == m_expanded;
        }

        public void SetMasterRowExpanded(int rowHandle, bool expanded)
        {
            SetMasterRowExpandedEx(rowHandle, -1, expanded);
        }

        // relationIndex: 主表 ChildRelations 的序号; -1 为上次的关系 (默认第一个)
        public void SetMasterRowExpandedEx(int rowHandle, int relationIndex, bool expanded)
        {
            DataRow row = GetDataRow(rowHandle);
            if (row == null || m_level > 0 || GridControl == null)
                return;
            if (relationIndex < 0)
                relationIndex = row == m_expanded ? m_expandedRel : 0;
            if (relationIndex >= row.Table.ChildRelations.Count)
                return;
            if (expanded)
            {
                m_expanded = row;
                m_expandedRel = relationIndex;
            }
            else if (row == m_expanded)
                m_expanded = null;
            else
                return;
            GridControl.ShowDetail(this);
            RefreshData();
        }

        // 明细 View 中各行的父行, 即展开的主行
        public int GetParentRowHandle(int rowHandle)
        {
            GridView parent = m_parent as GridView;
            return parent == null ? -1 : parent.ExpandedHandle;
        }

        #endregion

        #region Display

        internal override Control Host
        {
            get
            {
                if (m_host == null)
                {
                    m_grid = new ViewGrid(this);
                    m_grid.Dock = DockStyle.Fill;
                    m_caption = new Label();
                    m_caption.Dock = DockStyle.Top;
                    m_caption.Height = 20;
                    m_caption.TextAlign = ContentAlignment.MiddleLeft;
                    m_caption.BackColor = SystemColors.ControlDark;
                    m_caption.ForeColor = SystemColors.ControlLightLight;
                    m_host = new Panel();
                    m_host.Dock = DockStyle.Fill;
                    m_host.Controls.Add(m_grid);
                    m_host.Controls.Add(m_caption);
                    GroupPanelText = m_groupPanelText;
                    Rebuild();
                }
                return m_host;
            }
        }

        internal void FocusGrid()
        {
            if (m_grid != null && m_grid.CanFocus)
                m_grid.Focus();
        }

        internal void SetData(DataView dv, GridView parent, int level)
        {
            if (m_dv != null)
                m_dv.ListChanged -= DataView_ListChanged;
            m_dv = dv;
            m_parent = parent;
            m_level = level;
            m_expanded = null;
            m_sel.Clear();
            m_focused = RowCount > 0 ? 0 : -1;
            if (m_dv != null)
                m_dv.ListChanged += DataView_ListChanged;
            Rebuild();
            FocusedRowHandle = m_focused;
        }

        internal void ColumnsChanged()
        {
            if (m_dv != null)
                Rebuild();
        }

        // 展开的主行被删除时收起明细
        private void DataView_ListChanged(object sender, System.ComponentModel.ListChangedEventArgs e)
        {
            if (m_expanded != null && (m_expanded.RowState == DataRowState.Deleted || m_expanded.RowState == DataRowState.Detached))
            {
                m_expanded = null;
                GridControl.ShowDetail(this);
            }
            if (e.ListChangedType == System.ComponentModel.ListChangedType.ItemAdded && m_grid != null && m_grid.IsHandleCreated)
                m_grid.BeginInvoke(new MethodInvoker(Resync));
        }

        // Mono 的 DataView 对 AddNew 的行报两次 ItemAdded, 表格因此多出一行: 重新绑定
        internal void Resync()
        {
            if (m_grid.DataSource != m_dv || m_dv == null || m_grid.RowCount == m_dv.Count)
                return;
            int focused = m_focused;
            m_grid.DataSource = null;
            m_grid.DataSource = m_dv;
            FocusedRowHandle = Math.Min(focused, RowCount - 1);
        }

        // 按 Columns (可见者, 按 VisibleIndex) 生成表格的列; 没有列时显示全部字段
        private void Rebuild()
        {
            if (m_grid == null)
                return;
            m_grid.DataSource = null;
            m_grid.Columns.Clear();
            List<GridColumn> cols = m_columns.Where(c => c.Visible).OrderBy(c => c.VisibleIndex < 0 ? int.MaxValue : c.VisibleIndex).ToList();
            m_grid.AutoGenerateColumns = cols.Count == 0;
            foreach (GridColumn c in cols)
            {
                m_grid.Columns.Add(MakeColumn(c));
            }
            m_grid.MultiSelect = m_selection.MultiSelect;
            m_grid.AllowUserToOrderColumns = m_customization.AllowColumnMoving;
            m_grid.ScrollBars = VertScrollVisibility == ScrollVisibility.Never ? ScrollBars.Horizontal : ScrollBars.Both;
            m_grid.DataSource = m_dv;
        }

        private DataGridViewColumn MakeColumn(GridColumn c)
        {
            DataGridViewColumn col;
            Type type = m_dv != null && m_dv.Table.Columns.Contains(c.FieldName) ? m_dv.Table.Columns[c.FieldName].DataType : typeof(string);
            if (c.ColumnEdit is RepositoryItemCheckEdit || type == typeof(bool))
                col = new DataGridViewCheckBoxColumn();
            else if (c.ColumnEdit is RepositoryItemColorEdit)
            {
                // 颜色列: 已命名的非系统颜色
                DataGridViewComboBoxColumn combo = new DataGridViewComboBoxColumn();
                List<KeyValuePair<string, Color>> colors = new List<KeyValuePair<string, Color>>();
                foreach (KnownColor k in Enum.GetValues(typeof(KnownColor)))
                {
                    Color color = Color.FromKnownColor(k);
                    if (!color.IsSystemColor)
                        colors.Add(new KeyValuePair<string, Color>(color.Name, color));
                }
                combo.DataSource = colors;
                combo.DisplayMember = "Key";
                combo.ValueMember = "Value";
                combo.ValueType = typeof(Color);
                combo.DisplayStyle = DataGridViewComboBoxDisplayStyle.Nothing;
                col = combo;
            }
            else
                col = new DataGridViewTextBoxColumn();
            col.DataPropertyName = c.FieldName;
            col.Name = string.IsNullOrEmpty(c.Name) ? c.FieldName : c.Name;
            col.HeaderText = c.Caption ?? c.FieldName;
            col.FillWeight = c.Width > 0 ? c.Width : 75;
            col.ReadOnly = !c.OptionsColumn.AllowEdit;
            col.Resizable = c.OptionsColumn.AllowSize ? DataGridViewTriState.True : DataGridViewTriState.False;
            return col;
        }

        internal bool HasDetail
        {
            get { return m_level == 0 && m_dv != null && m_dv.Table.ChildRelations.Count > 0; }
        }

        // 右键也移动焦点行; 点击可展开行的行头切换明细
        internal void GridMouseDown(MouseEventArgs e)
        {
            if (!m_grid.Focused)
                m_grid.Focus();
            GridControl.SetFocusedView(this);
            DataGridView.HitTestInfo hit = m_grid.HitTest(e.X, e.Y);
            if (hit.RowIndex >= 0 && hit.RowIndex < RowCount)
            {
                if (e.Button == MouseButtons.Right && !m_grid.Rows[hit.RowIndex].Selected)
                    FocusedRowHandle = hit.RowIndex;
                if (e.Button == MouseButtons.Left && hit.Type == DataGridViewHitTestType.RowHeader && HasDetail)
                    SetMasterRowExpanded(hit.RowIndex, !GetMasterRowExpanded(hit.RowIndex));
            }
            GridControl.RaiseMouse(m_grid, e, true);
        }

        internal void GridFocusChanged()
        {
            if (m_grid.CurrentCellAddress.Y >= 0)
                m_focused = m_grid.CurrentCellAddress.Y;
        }

        #endregion
    }

    #region ViewGrid

    // 一个 View 的表格: 按键与鼠标交给 GridControl
    internal class ViewGrid : DataGridView
    {
        private GridView m_view;

        public ViewGrid(GridView view)
        {
            m_view = view;
            AllowUserToAddRows = false;
            AllowUserToDeleteRows = false;
            AllowUserToResizeRows = false;
            SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            ClipboardCopyMode = DataGridViewClipboardCopyMode.Disable;
            AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            BackgroundColor = SystemColors.Window;
            BorderStyle = BorderStyle.None;
            RowHeadersWidth = 40;
        }

        private const int WM_KEYDOWN = 0x100, WM_KEYUP = 0x101, WM_CHAR = 0x102;
        private bool m_suppressed;  // 上一个 KeyDown 已被处理: 其 KeyPress 与 KeyUp 不再交给表格

        // Mono 的 DataGridView 在 KeyDown 之前就按键进入单元格编辑 (KeyUp 时也会):
        // 先把 KeyDown 交给 GridControl, 被处理 (或 SuppressKeyPress) 的键不编辑、不改单元格
        protected override bool ProcessKeyEventArgs(ref Message m)
        {
            if (m.Msg == WM_KEYDOWN && m_view.GridControl != null)
            {
                KeyEventArgs e = new KeyEventArgs((Keys)m.WParam.ToInt32() | ModifierKeys);
                m_view.GridControl.RaiseKeyDown(e);
                m_suppressed = e.Handled;
                if (e.Handled)
                    return true;
            }
            if (m_suppressed && (m.Msg == WM_CHAR || m.Msg == WM_KEYUP))
            {
                m_suppressed = m.Msg != WM_KEYUP;
                return true;
            }
            return base.ProcessKeyEventArgs(ref m);
        }

        // 按键已在 ProcessKeyEventArgs 中交给 GridControl
        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.KeyData != Keys.Enter || IsCurrentCellInEditMode)
                base.OnKeyDown(e);
        }

        // Enter 不移到下一行, 只作为按键交给 GridControl (按键走哪条路径因平台而异)
        protected override bool ProcessDialogKey(Keys keyData)
        {
            if (keyData == Keys.Enter && !IsCurrentCellInEditMode)
            {
                if (m_view.GridControl != null)
                    m_view.GridControl.RaiseKeyDown(new KeyEventArgs(keyData));
                return true;
            }
            return base.ProcessDialogKey(keyData);
        }

        // 右键只移动焦点, 不进入编辑
        protected override void OnMouseDown(MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Right)
                base.OnMouseDown(e);
            m_view.GridMouseDown(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Right)
                base.OnMouseUp(e);
            m_view.GridControl.RaiseMouse(this, e, false);
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            m_view.Resync();
        }

        protected override void OnEnter(EventArgs e)
        {
            base.OnEnter(e);
            m_view.GridControl.SetFocusedView(m_view);
        }

        protected override void OnCurrentCellChanged(EventArgs e)
        {
            base.OnCurrentCellChanged(e);
            m_view.GridFocusChanged();
        }

        // 复选框与颜色选择立即写回
        protected override void OnCurrentCellDirtyStateChanged(EventArgs e)
        {
            base.OnCurrentCellDirtyStateChanged(e);
            if (IsCurrentCellDirty && !(CurrentCell is DataGridViewTextBoxCell))
                CommitEdit(DataGridViewDataErrorContexts.Commit);
        }

        // 颜色下拉框打开时选中单元格当前的颜色
        protected override void OnEditingControlShowing(DataGridViewEditingControlShowingEventArgs e)
        {
            base.OnEditingControlShowing(e);
            ComboBox combo = e.Control as ComboBox;
            if (combo != null && CurrentCell.Value is Color)
                combo.SelectedIndex = combo.FindStringExact(((Color)CurrentCell.Value).Name);
        }

        // 颜色单元格显示颜色名, 以该颜色为底色
        protected override void OnCellFormatting(DataGridViewCellFormattingEventArgs e)
        {
            base.OnCellFormatting(e);
            if (e.Value is Color)
            {
                Color c = (Color)e.Value;
                e.Value = c.Name;
                e.FormattingApplied = true;
                if (c.A > 0)
                {
                    e.CellStyle.BackColor = e.CellStyle.SelectionBackColor = c;
                    e.CellStyle.ForeColor = e.CellStyle.SelectionForeColor = c.GetBrightness() < 0.5 ? Color.White : Color.Black;
                }
            }
        }

        // 不在列表中的颜色名等值显示为空, 不报错
        protected override void OnDataError(bool displayErrorDialogIfNoHandler, DataGridViewDataErrorEventArgs e)
        {
            e.ThrowException = false;
        }

        // 可展开的行在行头显示 + / -
        protected override void OnRowPostPaint(DataGridViewRowPostPaintEventArgs e)
        {
            base.OnRowPostPaint(e);
            if (m_view.HasDetail)
            {
                string glyph = m_view.GetMasterRowExpanded(e.RowIndex) ? "-" : "+";
                e.Graphics.DrawString(glyph, Font, SystemBrushes.ControlText, e.RowBounds.Left + RowHeadersWidth - 14, e.RowBounds.Top + 3);
            }
        }
    }

    #endregion
}

namespace DevExpress.XtraGrid.Columns
{
    public class OptionsColumn
    {
        public bool AllowEdit { get; set; } = true;
        public bool AllowFocus { get; set; } = true;
        public bool AllowSize { get; set; } = true;
    }

    public class GridColumn
    {
        private OptionsColumn m_options = new OptionsColumn();

        public string Name { get; set; }
        public string Caption { get; set; }
        public string FieldName { get; set; }
        public bool Visible { get; set; }
        public int VisibleIndex { get; set; } = -1;
        public int Width { get; set; } = 75;
        public RepositoryItem ColumnEdit { get; set; }
        public OptionsColumn OptionsColumn { get { return m_options; } }
    }
}
