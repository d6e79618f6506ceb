/*
 * The Willow tab: a master-detail grid of the Project table with the child levels ResponseRule,
 * OverrideHost and Extension. On creation it hands its grid to DataHandle and KeyControl and loads
 * the data. Key presses go to KeyControl; a right-click shows CustomMenu for the level clicked.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraEditors.Repository;

namespace QualeTor
{
    public class ProjectGrid : UserControl
    {
        private DevExpress.XtraGrid.GridControl gcProject;
        private DevExpress.XtraGrid.Views.Grid.GridView gvProject;
        private DevExpress.XtraGrid.Views.Grid.GridView gvRule;
        private DevExpress.XtraGrid.Views.Grid.GridView gvHost;
        private DevExpress.XtraGrid.Views.Grid.GridView gvExten;
        private DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit checkEdit;

        private Willow m_MyWillow = null;
        private List<string> m_UrlList = null;

        public Willow MyWillow
        {
            get { return m_MyWillow; }
            set
            {
                m_MyWillow = value;
                if (value != null)
                    value.RefreshIcon();
            }
        }

        public List<string> UrlList
        {
            get { return m_UrlList; }
            set { m_UrlList = value; }
        }

        public ProjectGrid()
        {
            InitializeComponent();
            DataHandle.GridControl = this.gcProject;
            KeyControl.GridControl = this.gcProject;
            DataHandle.ProjectGrid = this;
            DataHandle.LoadXml();
        }

        private void InitializeComponent()
        {
            this.gcProject = new DevExpress.XtraGrid.GridControl();
            this.gvProject = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.gvRule = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.gvHost = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.gvExten = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.checkEdit = new DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit();
            ((System.ComponentModel.ISupportInitialize)(this.gcProject)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gvProject)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gvRule)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gvHost)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gvExten)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.checkEdit)).BeginInit();
            this.SuspendLayout();
            // 
            // gcProject
            // 
            this.gcProject.DataMember = "Project";
            this.gcProject.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gcProject.LevelTree.Nodes.Add("Project_ResponseRule", this.gvRule);
            this.gcProject.LevelTree.Nodes.Add("Project_OverrideHost", this.gvHost);
            this.gcProject.LevelTree.Nodes.Add("Project_Extension", this.gvExten);
            this.gcProject.MainView = this.gvProject;
            this.gcProject.Name = "gcProject";
            this.gcProject.RepositoryItems.AddRange(new DevExpress.XtraEditors.Repository.RepositoryItem[] {
            this.checkEdit});
            this.gcProject.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gvProject,
            this.gvRule,
            this.gvHost,
            this.gvExten});
            this.gcProject.KeyDown += new System.Windows.Forms.KeyEventHandler(this.gcProject_KeyDown);
            this.gcProject.MouseUp += new System.Windows.Forms.MouseEventHandler(this.gcProject_MouseUp);
            // 
            // views: 主View 列 Project, 子View 列其规则
            // 
            InitView(this.gvProject, "Projects (Enter: expand, Space: on/off, right-click: menu)", "Name", 400);
            InitView(this.gvRule, "ResponseRule", "Match", 300, "Action", 300, "WillowData", 100);
            InitView(this.gvHost, "OverrideHost", "IP", 150, "Name", 450);
            InitView(this.gvExten, "Extension", "Match", 300, "Action", 400);
            // 
            // checkEdit
            // 
            this.checkEdit.Name = "checkEdit";
            this.checkEdit.NullStyle = DevExpress.XtraEditors.Controls.StyleIndeterminate.Unchecked;
            // 
            // ProjectGrid
            // 
            this.Controls.Add(this.gcProject);
            this.Name = "ProjectGrid";
            this.Size = new System.Drawing.Size(818, 355);
            ((System.ComponentModel.ISupportInitialize)(this.gcProject)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gvProject)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gvRule)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gvHost)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gvExten)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.checkEdit)).EndInit();
            this.ResumeLayout(false);
        }

        // 列: Enabled 在前, 其后为 (字段, 宽度) 对
        private void InitView(GridView view, string caption, params object[] fields)
        {
            GridColumn col = new GridColumn();
            col.Caption = col.FieldName = "Enabled";
            col.ColumnEdit = this.checkEdit;
            col.Visible = true;
            col.VisibleIndex = 0;
            col.Width = 60;
            view.Columns.Add(col);
            for (int i = 0; i < fields.Length; i += 2)
            {
                col = new GridColumn();
                col.Caption = col.FieldName = fields[i].ToString();
                col.Visible = true;
                col.VisibleIndex = i / 2 + 1;
                col.Width = (int)fields[i + 1];
                view.Columns.Add(col);
            }
            view.GridControl = this.gcProject;
            view.Name = "gv" + caption;
            view.GroupPanelText = caption;
            view.OptionsSelection.MultiSelect = true;
            view.OptionsCustomization.AllowGroup = false;
            view.OptionsMenu.EnableColumnMenu = false;
        }

        private void gcProject_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                KeyControl.HandleKeyDown(e);
                // Space 与 Ctrl+键 已由 KeyControl 处理, 不再交给表格 (否则勾选框再切换一次, 或进入单元格编辑)
                if (e.KeyCode == Keys.Space || e.Control)
                    e.SuppressKeyPress = true;
            }
            catch (Exception ex)
            {
                YUExceptionHandler.HandlerErr(ex);
            }
        }

        // 右键: 按所点的层次显示菜单
        private void gcProject_MouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Right)
                return;
            GridView view = this.gcProject.FocusedView as GridView;
            DDType ddType = DDType.None;
            if (view == this.gvRule)
                ddType = DDType.DDRule;
            else if (view == this.gvHost)
                ddType = DDType.DDHost;
            else if (view == this.gvExten)
                ddType = DDType.DDExten;
            else if (view.FocusedRowHandle >= 0)
                ddType = DDType.DDProject;
            new CustomMenu(view, ddType).Show(e.Location);
        }

        /// <summary>
        /// 重算启用的规则, 更新 Tab 的图标
        /// </summary>
        public void RefreshData()
        {
            DataHandle.GetCheckedData();
            if (m_MyWillow != null)
                m_MyWillow.RefreshIcon();
        }

        public void SaveData()
        {
            DataHandle.SaveXmlIfLocal();
        }
    }
}
