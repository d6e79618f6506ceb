/*
 * The small dialogs of the Willow tab. EditRow edits the columns of one DataRow of the project
 * data: a check box for Enabled and one line per named column. OK writes the editors back into the
 * row in one edit, Cancel closes and leaves the row as it was. PathEdit and frmManHost reuse its
 * layout and override Save.
 */
using System;
using System.Data;
using System.Drawing;
using System.Collections.Generic;
using System.Windows.Forms;
using DevExpress.XtraEditors;

namespace QualeTor
{
    public class EditRow : DevExpress.XtraEditors.XtraForm
    {
        private DevExpress.XtraEditors.PanelControl panelControl;
        private DevExpress.XtraEditors.CheckEdit chkEnabled;
        private DevExpress.XtraEditors.SimpleButton btnOK;
        private DevExpress.XtraEditors.SimpleButton btnCancel;

        private DataRow m_Row = null;
        private string[] m_Columns;
        private Dictionary<string, Control> m_Edits = new Dictionary<string, Control>();
        private int m_Top = 8;

        public EditRow(DataRow row, string text, params string[] columns)
        {
            m_Row = row;
            m_Columns = columns;
            InitializeComponent(text);
            if (row != null && row.Table.Columns.Contains("Enabled"))
            {
                this.chkEnabled.Checked = Equals(row["Enabled"], true);
                AddLine("", this.chkEnabled, 19);
            }
            foreach (string column in columns)
            {
                Control edit = CreateEdit(column);
                edit.Name = column;
                edit.Text = row[column].ToString();
                AddLine(column + ":", edit, 21);
            }
        }

        private void InitializeComponent(string text)
        {
            this.panelControl = new DevExpress.XtraEditors.PanelControl();
            this.chkEnabled = new DevExpress.XtraEditors.CheckEdit();
            this.btnOK = new DevExpress.XtraEditors.SimpleButton();
            this.btnCancel = new DevExpress.XtraEditors.SimpleButton();
            ((System.ComponentModel.ISupportInitialize)(this.panelControl)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.chkEnabled.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // chkEnabled
            // 
            this.chkEnabled.Name = "Enabled";
            this.chkEnabled.Properties.Caption = "Enabled";
            // 
            // panelControl
            // 
            this.panelControl.Controls.Add(this.btnOK);
            this.panelControl.Controls.Add(this.btnCancel);
            this.panelControl.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panelControl.Name = "panelControl";
            this.panelControl.Size = new System.Drawing.Size(460, 32);
            // 
            // btnOK
            // 
            this.btnOK.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.btnOK.Location = new System.Drawing.Point(326, 5);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(60, 22);
            this.btnOK.Text = "OK";
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(392, 5);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(60, 22);
            this.btnCancel.Text = "Cancel";
            // 
            // EditRow
            // 
            this.AcceptButton = this.btnOK;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(460, 40);
            this.Controls.Add(this.panelControl);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = text;
            ((System.ComponentModel.ISupportInitialize)(this.panelControl)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.chkEnabled.Properties)).EndInit();
            this.ResumeLayout(false);
        }

        /// <summary>
        /// 列的编辑框, 默认为 TextEdit
        /// </summary>
        protected virtual Control CreateEdit(string column)
        {
            return new DevExpress.XtraEditors.TextEdit();
        }

        protected Control Edit(string column)
        {
            return m_Edits[column];
        }

        // 加一行: 左边标签, 右边编辑框; 窗体随之变高
        protected void AddLine(string caption, Control edit, int height)
        {
            if (caption != "")
            {
                LabelControl label = new LabelControl();
                label.Location = new Point(8, m_Top + 3);
                label.Text = caption;
                this.Controls.Add(label);
            }
            edit.Location = new Point(90, m_Top);
            edit.Size = new Size(360, height);
            this.Controls.Add(edit);
            m_Edits[edit.Name] = edit;
            m_Top += height + 6;
            this.ClientSize = new Size(460, m_Top + 34);
        }

        /// <summary>
        /// 写回 DataRow
        /// </summary>
        protected virtual void Save()
        {
            m_Row.BeginEdit();
            if (m_Edits.ContainsKey("Enabled"))
                m_Row["Enabled"] = this.chkEnabled.Checked;
            foreach (string column in m_Columns)
            {
                m_Row[column] = m_Edits[column].Text;
            }
            m_Row.EndEdit();
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            try
            {
                Save();
            }
            catch (Exception ex)
            {
                YUExceptionHandler.HandlerErr(ex);
            }
            this.DialogResult = DialogResult.OK;
            this.Close();
        }
    }

    public class EditProject : EditRow
    {
        public EditProject(DataRow row) : base(row, "Edit Project", "Name") { }
    }

    public class EditHost : EditRow
    {
        public EditHost(DataRow row) : base(row, "Edit Host", "IP", "Name") { }
    }

    public class EditExten : EditRow
    {
        public EditExten(DataRow row) : base(row, "Edit Extension", "Match", "Action") { }
    }

    /// <summary>
    /// Action 下拉取自 Config.SetItemData; 选 "Find a file..." 时选文件.
    /// 按 AddRule 表: 输入 URL 后补全 Action, 选文件后补全 Match.
    /// </summary>
    public class EditRule : EditRow
    {
        private const string FIND_FILE = "Find a file...";
        private string m_PreAction = "";

        public EditRule(DataRow row) : base(row, "Edit Rule", "Match", "Action", "WillowData")
        {
            Edit("Match").Leave += new EventHandler(Match_Leave);
            m_PreAction = Edit("Action").Text;
        }

        protected override Control CreateEdit(string column)
        {
            if (column != "Action")
                return base.CreateEdit(column);
            ComboBox cmbAction = new ComboBox();
            Config.SetItemData(cmbAction);
            cmbAction.SelectedIndexChanged += new EventHandler(Action_SelectedIndexChanged);
            return cmbAction;
        }

        private void Match_Leave(object sender, EventArgs e)
        {
            Control action = Edit("Action");
            if (action.Text != "")
                return;
            RuleData data = DataHandle.GetAddRuleData(AddRuleType.URL, Edit("Match").Text);
            if (data != null)
                action.Text = data.Action;
        }

        private void Action_SelectedIndexChanged(object sender, EventArgs e)
        {
            Control action = sender as Control;
            if (action.Text != FIND_FILE)
            {
                m_PreAction = action.Text;
                return;
            }
            OpenFileDialog dialog = new OpenFileDialog();
            string file = dialog.ShowDialog(this) == DialogResult.OK ? dialog.FileName : null;
            dialog.Dispose();
            if (file == null)
            {
                action.Text = m_PreAction;
                return;
            }
            SetFile(file);
        }

        /// <summary>
        /// 选中的文件作为 Action; Match 为空时按 AddRule 表补全
        /// </summary>
        private void SetFile(string file)
        {
            Edit("Action").Text = m_PreAction = file;
            RuleData data = DataHandle.GetAddRuleData(AddRuleType.File, file);
            if (Edit("Match").Text == "" && data != null)
                Edit("Match").Text = data.Match;
        }
    }

    /// <summary>
    /// 编辑 NetPath / TempPath, 保存后刷新 EditConfig
    /// </summary>
    public class PathEdit : EditRow
    {
        private string m_Key;
        private EditConfig m_Owner;
        private TextEdit txtPath = new TextEdit();

        public PathEdit(string key, string value, EditConfig owner) : base(null, "Edit " + key)
        {
            m_Key = key;
            m_Owner = owner;
            txtPath.Name = key;
            txtPath.Text = value;
            AddLine(key + ":", txtPath, 21);
        }

        protected override void Save()
        {
            DataHandle.SetValueByName(m_Key, txtPath.Text);
            m_Owner.InitPath();
        }
    }

    /// <summary>
    /// Manage Host: 项目的 Host 以 hosts 文件的行显示, OK 时以所输入的行替换
    /// </summary>
    public class frmManHost : EditRow
    {
        private object m_ProjectId;
        private TextBox txtHosts = new TextBox();

        public frmManHost(DataRow row) : base(null, "Manage Host")
        {
            m_ProjectId = row["Project_Id"];    // Project 行或 Host 行都带 Project_Id
            List<string> lines = new List<string>();
            foreach (DataRow r in HostRows())
            {
                lines.Add(new HostData(r).ToString());
            }
            txtHosts.Name = "Hosts";
            txtHosts.Multiline = true;
            txtHosts.AcceptsReturn = true;
            txtHosts.ScrollBars = ScrollBars.Both;
            txtHosts.WordWrap = false;
            txtHosts.Text = string.Join(Environment.NewLine, lines.ToArray());
            AddLine("Hosts:", txtHosts, 200);
        }

        private List<DataRow> HostRows()
        {
            List<DataRow> rows = new List<DataRow>();
            foreach (DataRow r in DataHandle.DataDS.Tables["OverrideHost"].Rows)
            {
                if (r.RowState != DataRowState.Deleted && Equals(r["Project_Id"], m_ProjectId))
                    rows.Add(r);
            }
            return rows;
        }

        protected override void Save()
        {
            DataTable table = DataHandle.DataDS.Tables["OverrideHost"];
            KeyControl.NeedChangedEvent = false;    // 不弹出 EditHost
            try
            {
                foreach (DataRow r in HostRows())
                {
                    r.Delete();
                }
                foreach (string line in txtHosts.Lines)
                {
                    HostData host = HostData.Parse(line);
                    if (host == null)
                        continue;
                    DataRow r = table.NewRow();
                    r["Project_Id"] = m_ProjectId;
                    r["Enabled"] = host.Enabled;
                    r["IP"] = host.IP;
                    r["Name"] = host.Host;
                    table.Rows.Add(r);
                }
            }
            finally
            {
                KeyControl.NeedChangedEvent = true;
            }
        }
    }
}
