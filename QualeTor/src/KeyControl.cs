/*
 * Keyboard shortcuts and context-menu commands act on a DevExpress grid of projects with
 * OverrideHost, ResponseRule and Extension detail rows, all held in DataHandle.DataDS. All state
 * is static: the GridControl must be assigned before any handler runs, and copy/paste goes through
 * a private clipboard of detached DataRow snapshots plus the name of their table. Both entry
 * points do nothing unless DataHandle.IsLocal is true. Add, paste and project copy set the new
 * rows' Project_Id and then expand the matching detail relation with ShowTable.
 */
using System;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Views.Base;
using System.Data;
using System.Collections;
using System.Windows.Forms;

namespace QualeTor
{
    class KeyControl
    {
        /// <summary>
        /// Name of the table the clipboard rows came from; empty means nothing is copied.
        /// </summary>
        public static string CopyTableName
        {
            get { return m_CopyTableName; }
            set { m_CopyTableName = value; }
        }
        /// <summary>
        /// Held false for the whole batch while PasteItems adds rows, then set back to true.
        /// </summary>
        public static bool NeedChangedEvent
        {
            get { return m_NeedChangedEvent; }
            set { m_NeedChangedEvent = value; }
        }
        /// <summary>
        /// The grid every handler reads FocusedView or MainView from; until it is set, handlers
        /// throw NullReferenceException.
        /// </summary>
        public static GridControl GridControl
        {
            get { return m_GridControl; }
            set { m_GridControl = value; }
        }
        internal static void HandleKeyDown(KeyEventArgs e)
        {
            if (!DataHandle.IsLocal)
                return;
            // Enter, Space and Delete act without modifiers; every letter shortcut requires Ctrl,
            // and other keys are ignored.
            switch (e.KeyCode)
            {
                case Keys.W:
                    if (e.Control)
                        WillowAction.ShowAbout();
                    break;
                case Keys.G:
                    if (e.Control)
                        WillowAction.ShowConfig();
                    break;
                case Keys.Enter:
                    ToggleDetailView();
                    break;
                case Keys.Space:
                    ToggleEnabled();
                    break;
                case Keys.Delete:
                    DeleteItems();
                    break;
                case Keys.C:
                    if (e.Control)
                        CopyItems();
                    break;
                case Keys.V:
                    if (e.Control)
                        PasteItems();
                    break;
                case Keys.P:
                    if (e.Control)
                        AddProject();
                    break;
                case Keys.U:
                    if (e.Control)
                        AddRule();
                    break;
                case Keys.O:
                    if (e.Control)
                        AddHost();
                    break;
                case Keys.N:
                    if (e.Control)
                        AddExten();
                    break;
                case Keys.D:
                    if (e.Control)
                        EditItem();
                    break;
            }
        }

        internal static void HandleMenuDown(string key)
        {
            if (!DataHandle.IsLocal)
                return;
            // Enum.Parse throws ArgumentException when the key is not a MenuActionType name; the
            // per-type delete, copy, paste and edit entries share one handler because those
            // handlers work from the focused view.
            switch ((MenuActionType)Enum.Parse(typeof(MenuActionType), key))
            {
                case MenuActionType.About:
                    WillowAction.ShowAbout();
                    break;
                case MenuActionType.Config:
                    WillowAction.ShowConfig();
                    break;
                case MenuActionType.DeleteProject:
                case MenuActionType.DeleteRule:
                case MenuActionType.DeleteHost:
                case MenuActionType.DeleteExten:
                    DeleteItems();
                    break;
                case MenuActionType.CopyProject:
                case MenuActionType.CopyRule:
                case MenuActionType.CopyHost:
                case MenuActionType.CopyExten:
                    CopyItems();
                    break;
                case MenuActionType.PasteProject:
                case MenuActionType.PasteRule:
                case MenuActionType.PasteHost:
                case MenuActionType.PasteExten:
                    PasteItems();
                    break;
                case MenuActionType.ManHost:
                    ManHost();
                    break;
                case MenuActionType.AddProject:
                    AddProject();
                    break;
                case MenuActionType.ExportProject:
                    ExportProject();
                    break;
                case MenuActionType.AddRule:
                    AddRule();
                    break;
                case MenuActionType.AddHost:
                    AddHost();
                    break;
                case MenuActionType.AddExten:
                    AddExten();
                    break;
                case MenuActionType.EditProject:
                case MenuActionType.EditRule:
                case MenuActionType.EditHost:
                case MenuActionType.EditExten:
                    EditItem();
                    break;
            }
        }
        // (Enter) 展开/收缩 DataRow 的子 View; 当到达子View 再按时, 收缩父View
        internal static void ToggleDetailView()
        {
            GridView view = m_GridControl.FocusedView as GridView;
            int rowHandle = view.FocusedRowHandle;
            // DetailLevel 0 is the project (master) view, where Enter flips the focused row's
            // expansion.
            if (view.DetailLevel == 0)
            {   // 是主View
                if (!view.GetMasterRowExpanded(rowHandle))
                {
                    view.SetMasterRowExpanded(rowHandle, true);
                }
                else
                {   // 收缩
                    view.SetMasterRowExpanded(rowHandle, false);
                }
            }
            else
            {
                // In a detail view Enter collapses the detail by collapsing the parent view's
                // focused row.
                view = view.ParentView as GridView;
                view.SetMasterRowExpanded(view.FocusedRowHandle, false);
            }
        }
        // 切换 DataRow.Enabled
        internal static void ToggleEnabled()
        {
            GridView view = m_GridControl.FocusedView as GridView;
            int[] handles = view.GetSelectedRows();
            for (int i = 0; i < handles.Length; i++)
            {
                // Selected handles that don't map to a DataRow return null and are skipped.
                DataRow dr = view.GetDataRow(handles[i]);
                if (dr != null)
                    dr["Enabled"] = !Convert.ToBoolean(dr["Enabled"]);
            }
        }
        // 删除
        internal static void DeleteItems()
        {
            GridView view = m_GridControl.FocusedView as GridView;
            if (view != null)
            {
                view.DeleteSelectedRows();
                // Refocus the selection on the first row after deletion.
                view.SelectRow(0);
            }
        }
        // 编辑
        internal static void EditItem()
        {
            GridView view = m_GridControl.FocusedView as GridView;
            if (view != null)
            {
                DataRow dr = view.GetFocusedDataRow();
                if (dr == null)
                    return;
                // A master-level row always opens the project editor; detail rows choose an editor
                // by table name, and a table name matching none of the three opens nothing.
                if (view.DetailLevel == 0)
                {   // Project
                    EditProject form = new EditProject(dr);
                    form.ShowDialog();
                }
                else
                {
                    string tableName = dr.Table.TableName;
                    if (tableName == LevelRelationType.OverrideHost.ToString())
                    {
                        EditHost form = new EditHost(dr);
                        form.ShowDialog();
                    }
                    else if (tableName == LevelRelationType.ResponseRule.ToString())
                    {
                        EditRule form = new EditRule(dr);
                        form.ShowDialog();
                    }
                    else if (tableName == LevelRelationType.Extension.ToString())
                    {
                        EditExten form = new EditExten(dr);
                        form.ShowDialog();
                    }
                }
            }
        }
        // MAN 替换
        internal static void ManHost()
        {
            GridView view = m_GridControl.FocusedView as GridView;
            if (view != null)
            {
                DataRow dr = view.GetFocusedDataRow();
                if (dr == null)
                    return;

                // Opens the MAN host replacement dialog for the focused row, whatever level it is
                // on.
                frmManHost form = new frmManHost(dr);
                form.ShowDialog();
            }
        }

        // 打开对应层次的表格
        internal static void ShowTable(LevelRelationType type)
        {
            GridView view = m_GridControl.FocusedView as GridView;
            // The enum value doubles as the relation index passed to SetMasterRowExpandedEx, so
            // LevelRelationType values must follow the grid's relation order; Project has no
            // relation and returns.
            int levelType = (int)type;
            if (type == LevelRelationType.Project)
                return;
            if (view.DetailLevel == 0)
            {
                view.SetMasterRowExpandedEx(view.FocusedRowHandle, levelType, true);
            }
            else
            {
                // From a detail view, the relation is expanded on the owning project row, found
                // through the parent row handle.
                GridView parentView = view.ParentView as GridView;
                parentView.SetMasterRowExpandedEx(view.GetParentRowHandle(view.FocusedRowHandle), levelType, true);
            }
        }

        // 复制
        internal static void CopyItems()
        {
            GridView view = m_GridControl.FocusedView as GridView;
            int[] handles = view.GetSelectedRows();
            // Each copy replaces the clipboard; the table name recorded is that of the last
            // snapshot.
            m_CopyList.Clear();
            m_CopyTableName = string.Empty;
            for (int i = 0; i < handles.Length; i++)
            {
                DataRow dr = view.GetDataRow(handles[i]);
                if (dr != null)
                {
                    // NewRow plus a cloned ItemArray gives a detached copy, so later edits to the
                    // source row don't reach the clipboard.
                    DataRow copyRow = dr.Table.NewRow();
                    copyRow.ItemArray = (dr.ItemArray.Clone()) as object[];
                    m_CopyList.Add(copyRow);
                    m_CopyTableName = dr.Table.TableName;
                }
            }
        }
        // 粘贴
        internal static void PasteItems()
        {
            GridView view = m_GridControl.FocusedView as GridView;
            if (view == null || m_CopyTableName == string.Empty || m_CopyList.Count <= 0)
                return;
            int fRowHandle = view.FocusedRowHandle;
            // The target project comes from the focused row of the current view; detail rows also
            // carry Project_Id, so pasting onto one attaches to its project.
            DataRow parent = view.GetDataRow(fRowHandle);
            DataTable t = DataHandle.DataDS.Tables[m_CopyTableName];
            // With no focused row or an unknown table nothing is added, but the view expansion and
            // clipboard clearing below still run.
            if (fRowHandle >= 0 && t != null && parent != null)
            {
                NeedChangedEvent = false;
                for (int i = 0; i < m_CopyList.Count; i++)
                {
                    DataRow sRow = m_CopyList[i] as DataRow;
                    if (m_CopyTableName == LevelRelationType.Project.ToString())
                    {
                        // Project rows are rebuilt as new projects with their detail rows; other
                        // rows are moved onto the focused project, e.g. rules copied from project
                        // 3 and pasted on project 7 get Project_Id 7.
                        CopyProject(sRow);
                    }
                    else
                    {
                        sRow["Project_Id"] = parent["Project_Id"]; // 重置Project_Id
                        t.Rows.Add(sRow);
                    }
                }
                NeedChangedEvent = true;
            }
            ShowTable((LevelRelationType)Enum.Parse(typeof(LevelRelationType), m_CopyTableName));
            // Clearing afterwards makes each copy pasteable only once, because the same snapshot
            // DataRow objects were just added to the table.
            m_CopyTableName = "";
            m_CopyList.Clear();
        }
        // 导出
        private static void ExportProject()
        {
            GridView view = m_GridControl.FocusedView as GridView;
            int[] handles = view.GetSelectedRows();
            // Only acts in the project view; snapshots are appended to the clipboard without
            // clearing it first.
            if (view.DetailLevel == 0)
            {   // Project
                for (int i = 0; i < handles.Length; i++)
                {
                    DataRow dr = view.GetDataRow(handles[i]);
                    if (dr != null)
                    {
                        DataRow copyRow = dr.Table.NewRow();
                        copyRow.ItemArray = (dr.ItemArray.Clone()) as object[];
                        m_CopyList.Add(copyRow);
                        m_CopyTableName = dr.Table.TableName;
                    }
                }
            }
        }
        // 增加 Project
        internal static DataRow AddProject()
        {
            DataSet ds = DataHandle.DataDS;
            DataRow newProRow = ds.Tables[LevelRelationType.Project.ToString()].NewRow();
            // Every new project links to the first dsProject row, so that table must hold at least
            // one row or the index throws.
            newProRow["dsProject_Id"] = ds.Tables["dsProject"].Rows[0]["dsProject_Id"];
            newProRow["Enabled"] = true;
            newProRow.Table.Rows.Add(newProRow);
            // The master view is refreshed explicitly after the direct table insert.
            m_GridControl.MainView.RefreshData();
            return newProRow;
        }
        // 增加 OverrideHost
        internal static void AddHost()
        {
            DataSet ds = DataHandle.DataDS;
            DataTable newTable = ds.Tables[LevelRelationType.OverrideHost.ToString()];
            DataRow newRow = newTable.NewRow();
            GridView view = m_GridControl.FocusedView as GridView;
            int fRowHandle = view.FocusedRowHandle;
            // The new row is created before this check; on return it is never added and simply
            // discarded.
            if (fRowHandle < 0)    // 状态防御
                return;
            // The focused row may be a project or a detail row; either way its Project_Id ties the
            // new host to that project.
            newRow["Project_Id"] = view.GetDataRow(fRowHandle)["Project_Id"];
            newRow["Enabled"] = true;
            newTable.Rows.Add(newRow);
            ShowTable(LevelRelationType.OverrideHost);
        }
        // 增加 ResponseRule
        internal static void AddRule()
        {
            DataSet ds = DataHandle.DataDS;
            DataTable newTable = ds.Tables[LevelRelationType.ResponseRule.ToString()];
            DataRow newRow = newTable.NewRow();
            GridView view = m_GridControl.FocusedView as GridView;
            int fRowHandle = view.FocusedRowHandle;
            if (fRowHandle < 0)    // 状态防御
                return;
            // Same flow as AddHost: take Project_Id from the focused row, enable the rule, add it
            // and expand the ResponseRule relation.
            newRow["Project_Id"] = view.GetDataRow(fRowHandle)["Project_Id"];
            newRow["Enabled"] = true;
            newTable.Rows.Add(newRow);
            ShowTable(LevelRelationType.ResponseRule);
        }
        // 增加 Extension
        private static void AddExten()
        {
            DataSet ds = DataHandle.DataDS;
            DataTable newTable = ds.Tables[LevelRelationType.Extension.ToString()];
            DataRow newRow = newTable.NewRow();
            GridView view = m_GridControl.FocusedView as GridView;
            int fRowHandle = view.FocusedRowHandle;
            if (fRowHandle < 0)    // 状态防御
                return;
            // Same flow as AddHost, for the Extension table.
            newRow["Project_Id"] = view.GetDataRow(fRowHandle)["Project_Id"];
            newRow["Enabled"] = true;
            newTable.Rows.Add(newRow);
            ShowTable(LevelRelationType.Extension);
        }
        // 复制 Project
        private static void CopyProject(int rowHandle)
        {
            if (rowHandle < 0)
                return;
            // Handles are resolved against the master view, so the handle must come from the
            // project grid.
            GridView view = m_GridControl.MainView as GridView;
            CopyProject(view.GetDataRow(rowHandle));
        }
        private static void CopyProject(DataRow dr)
        {
            if (dr == null)
                return;
            GridView view = m_GridControl.MainView as GridView;
            object dsProject_Id = dr["dsProject_Id"];
            int Old_Project_Id = (int)dr["Project_Id"];
            object Old_Project_Name = dr["Name"];
            // The project is added through the main view's DataView so the table fills Project_Id,
            // read back right after AddNew and before EndEdit commits the row.
            DataRowView rowV = (DataRowView)((DataView)view.DataSource).AddNew();
            int New_Project_Id = (int)rowV["Project_Id"];
            rowV["Enabled"] = false;
            // The copy starts disabled and is named after its source, e.g. "Demo" becomes "Demo
            // Copy".
            rowV["Name"] = string.Format("{0} Copy", Old_Project_Name);
            rowV["dsProject_Id"] = dsProject_Id;
            rowV.EndEdit();

            DataSet ds = DataHandle.DataDS;
            // Each of the three detail tables is copied from the old Project_Id to the new one.
            CopyProject(ds, Old_Project_Id, New_Project_Id, LevelRelationType.ResponseRule.ToString());
            CopyProject(ds, Old_Project_Id, New_Project_Id, LevelRelationType.OverrideHost.ToString());
            CopyProject(ds, Old_Project_Id, New_Project_Id, LevelRelationType.Extension.ToString());
        }
        private static void CopyProject(DataSet ds, int oldId, int newId, string tableName)
        {
            DataTable t = ds.Tables[tableName];
            if (t == null)
                return;
            // Select gives a fixed array (filter e.g. "Project_Id = 5"), so copies added in the
            // loop are not selected again.
            DataRow[] rows = t.Select(string.Format("Project_Id = {0}", oldId));
            for (int i = 0; i < rows.Length; i++)
            {
                DataRow tRow = CopyDataRow(rows[i]);
                // Every copied value is kept except Project_Id, which moves the copy to the new
                // project.
                tRow["Project_Id"] = newId;
                t.Rows.Add(tRow);
            }
        }
        private static DataRow CopyDataRow(DataRow row)
        {
            // Values are copied by column name into a detached row, key columns included; the
            // caller must add the row to the table.
            DataRow newRow = row.Table.NewRow();
            string columnName = "";
            for (int i = 0; i < row.Table.Columns.Count; i++)
            {
                columnName = row.Table.Columns[i].ColumnName;
                newRow[columnName] = row[columnName];
            }
            return newRow;
        }

        /// <summary>
        /// Set through the GridControl property; every handler depends on it.
        /// </summary>
        private static GridControl m_GridControl = null;
        private static string m_CopyTableName = string.Empty;
        /// <summary>
        /// Detached DataRow snapshots from one table, filled by CopyItems or ExportProject and
        /// emptied after a paste.
        /// </summary>
        private static ArrayList m_CopyList = new ArrayList();
        private static bool m_NeedChangedEvent = true;
    }
}
