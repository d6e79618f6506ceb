/*
 * Edits the add-in's settings through two grids bound to the configuration DataSet (tables
 * "MatchShow" and "AddRule") and a panel of editors filled from Config and SessionControl. The
 * grid's Load event binds both grids and then fills the panel, so the values appear only once the
 * controls exist. The check boxes write through DataHandle.SetValueByName as soon as they change,
 * while grid edits stay pending in the DataSet. OK commits those edits, re-runs the session, rule
 * and path initialisers, saves the text settings and persists the configuration. Cancel rolls back
 * the pending DataSet edits.
 */
using System;
using System.Data;
using System.Drawing;
using System.Web;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraEditors;

namespace QualeTor
{
    /// <summary>
    /// Laid out top to bottom as the style grid gcConfig, the rule grid gcPath and a bottom-docked
    /// panel with the editors and buttons; OK is the AcceptButton, so Enter runs btnSave_Click, and
    /// Cancel is the CancelButton, so Esc runs btnCancel_Click.
    /// </summary>
    public class EditConfig : DevExpress.XtraEditors.XtraForm
    {
        private DevExpress.XtraGrid.GridControl gcConfig;
        private DevExpress.XtraGrid.Views.Grid.GridView gvConfig;
        private DevExpress.XtraGrid.Views.Grid.GridView gridView2;
        private DevExpress.XtraGrid.Columns.GridColumn ceType;
        private DevExpress.XtraEditors.Repository.RepositoryItemColorEdit colorEdit;
        private DevExpress.XtraGrid.Columns.GridColumn ceBackColor;
        private DevExpress.XtraGrid.Columns.GridColumn ceBold;
        private DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit checkEdit;
        private DevExpress.XtraGrid.Columns.GridColumn ceItalic;
        private DevExpress.XtraGrid.Columns.GridColumn ceStrikeout;
        private DevExpress.XtraEditors.PanelControl panelControl;
        private DevExpress.XtraGrid.GridControl gcPath;
        private DevExpress.XtraGrid.Views.Grid.GridView gvPath;
        private DevExpress.XtraEditors.SimpleButton btnCancel;
        private DevExpress.XtraEditors.SimpleButton btnSave;

        private System.ComponentModel.IContainer components = null;

        private DevExpress.XtraGrid.Columns.GridColumn gcType;
        private DevExpress.XtraGrid.Columns.GridColumn gcFileType;
        private DevExpress.XtraGrid.Columns.GridColumn gcURL;
        private DevExpress.XtraGrid.Columns.GridColumn gcPath1;
        private DevExpress.XtraGrid.Columns.GridColumn gcColor;
        private DevExpress.XtraEditors.HyperLinkEdit netPathEdit;
        private DevExpress.XtraEditors.LabelControl labelControl2;
        private DevExpress.XtraEditors.LabelControl labelControl1;
        private DevExpress.XtraEditors.HyperLinkEdit tempPathEdit;
        private DevExpress.XtraEditors.CheckEdit chkBOM;
        private DevExpress.XtraEditors.LabelControl labelControl4;
        private DevExpress.XtraEditors.SpinEdit seNetSpeed;
        private DevExpress.XtraEditors.CheckEdit chkImage;
        private DevExpress.XtraEditors.LabelControl labelControl3;
        private DevExpress.XtraEditors.LabelControl labelControl6;
        private DevExpress.XtraEditors.LabelControl labelControl5;
        private DevExpress.XtraEditors.TextEdit txtMinName;
        private DevExpress.XtraEditors.TextEdit txtFormatName;
        private DevExpress.XtraEditors.LabelControl labelControl7;
        private DevExpress.XtraEditors.ComboBoxEdit cmbEncoder;
        private DevExpress.XtraEditors.CheckEdit chkOnlyShow;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            // m_ds is DataHandle.ConfigDS rather than a DataSet made here, so its MatchShow table
            // holds a reference to this form's handler; removing it keeps later changes to that
            // table from calling into a disposed form.
            if (disposing && (m_ds != null))
            {
                m_ds.Tables["MatchShow"].ColumnChanged -= new DataColumnChangeEventHandler(ConfigEdit_ColumnChanged);
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Grid columns bind by FieldName, so MatchShow needs Type, Color1, BackColor1, Bold,
        /// Italic and Strikeout, and AddRule needs Type, FileType, URL and Path. One colorEdit
        /// serves both colour columns and one checkEdit the three font flags, showing a null flag
        /// as unchecked. Only gvPath allows adding and deleting rows, and the style grid's Type
        /// column is read-only.
        /// </summary>
        private void InitializeComponent()
        {
            this.gcConfig = new DevExpress.XtraGrid.GridControl();
            this.gvConfig = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.ceType = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gcColor = new DevExpress.XtraGrid.Columns.GridColumn();
            this.colorEdit = new DevExpress.XtraEditors.Repository.RepositoryItemColorEdit();
            this.ceBackColor = new DevExpress.XtraGrid.Columns.GridColumn();
            this.ceBold = new DevExpress.XtraGrid.Columns.GridColumn();
            this.checkEdit = new DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit();
            this.ceItalic = new DevExpress.XtraGrid.Columns.GridColumn();
            this.ceStrikeout = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gridView2 = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.panelControl = new DevExpress.XtraEditors.PanelControl();
            this.cmbEncoder = new DevExpress.XtraEditors.ComboBoxEdit();
            this.labelControl7 = new DevExpress.XtraEditors.LabelControl();
            this.txtFormatName = new DevExpress.XtraEditors.TextEdit();
            this.txtMinName = new DevExpress.XtraEditors.TextEdit();
            this.labelControl6 = new DevExpress.XtraEditors.LabelControl();
            this.labelControl5 = new DevExpress.XtraEditors.LabelControl();
            this.labelControl3 = new DevExpress.XtraEditors.LabelControl();
            this.chkImage = new DevExpress.XtraEditors.CheckEdit();
            this.labelControl4 = new DevExpress.XtraEditors.LabelControl();
            this.seNetSpeed = new DevExpress.XtraEditors.SpinEdit();
            this.chkBOM = new DevExpress.XtraEditors.CheckEdit();
            this.tempPathEdit = new DevExpress.XtraEditors.HyperLinkEdit();
            this.netPathEdit = new DevExpress.XtraEditors.HyperLinkEdit();
            this.labelControl2 = new DevExpress.XtraEditors.LabelControl();
            this.labelControl1 = new DevExpress.XtraEditors.LabelControl();
            this.btnCancel = new DevExpress.XtraEditors.SimpleButton();
            this.btnSave = new DevExpress.XtraEditors.SimpleButton();
            this.gcPath = new DevExpress.XtraGrid.GridControl();
            this.gvPath = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.gcType = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gcFileType = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gcURL = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gcPath1 = new DevExpress.XtraGrid.Columns.GridColumn();
            this.chkOnlyShow = new DevExpress.XtraEditors.CheckEdit();
            ((System.ComponentModel.ISupportInitialize)(this.gcConfig)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gvConfig)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.colorEdit)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.checkEdit)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridView2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.panelControl)).BeginInit();
            this.panelControl.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.cmbEncoder.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtFormatName.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtMinName.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.chkImage.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.seNetSpeed.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.chkBOM.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.tempPathEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.netPathEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gcPath)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gvPath)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.chkOnlyShow.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // gcConfig
            // 
            this.gcConfig.Dock = System.Windows.Forms.DockStyle.Top;
            this.gcConfig.Location = new System.Drawing.Point(0, 0);
            this.gcConfig.MainView = this.gvConfig;
            this.gcConfig.Name = "gcConfig";
            this.gcConfig.RepositoryItems.AddRange(new DevExpress.XtraEditors.Repository.RepositoryItem[] {
            this.colorEdit,
            this.checkEdit});
            this.gcConfig.Size = new System.Drawing.Size(689, 120);
            this.gcConfig.TabIndex = 0;
            this.gcConfig.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gvConfig,
            this.gridView2});
            this.gcConfig.Load += new System.EventHandler(this.gcConfig_Load);
            // 
            // gvConfig
            // 
            this.gvConfig.Columns.AddRange(new DevExpress.XtraGrid.Columns.GridColumn[] {
            this.ceType,
            this.gcColor,
            this.ceBackColor,
            this.ceBold,
            this.ceItalic,
            this.ceStrikeout});
            this.gvConfig.GridControl = this.gcConfig;
            this.gvConfig.GroupPanelText = "Macth Style Config:";
            this.gvConfig.Name = "gvConfig";
            this.gvConfig.OptionsCustomization.AllowColumnMoving = false;
            this.gvConfig.OptionsCustomization.AllowFilter = false;
            this.gvConfig.OptionsCustomization.AllowGroup = false;
            this.gvConfig.OptionsMenu.EnableColumnMenu = false;
            this.gvConfig.OptionsMenu.EnableFooterMenu = false;
            this.gvConfig.OptionsMenu.EnableGroupPanelMenu = false;
            this.gvConfig.OptionsMenu.ShowGroupSortSummaryItems = false;
            this.gvConfig.VertScrollVisibility = DevExpress.XtraGrid.Views.Base.ScrollVisibility.Never;
            // 
            // ceType
            // 
            this.ceType.Caption = "Type";
            this.ceType.FieldName = "Type";
            this.ceType.Name = "ceType";
            this.ceType.OptionsColumn.AllowEdit = false;
            this.ceType.OptionsColumn.AllowFocus = false;
            this.ceType.Visible = true;
            this.ceType.VisibleIndex = 0;
            // 
            // gcColor
            // 
            this.gcColor.Caption = "Color";
            this.gcColor.ColumnEdit = this.colorEdit;
            this.gcColor.FieldName = "Color1";
            this.gcColor.Name = "gcColor";
            this.gcColor.Visible = true;
            this.gcColor.VisibleIndex = 1;
            // 
            // colorEdit
            // 
            this.colorEdit.AutoHeight = false;
            this.colorEdit.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.colorEdit.Name = "colorEdit";
            this.colorEdit.ShowColorDialog = false;
            this.colorEdit.ShowCustomColors = false;
            this.colorEdit.ShowSystemColors = false;
            // 
            // ceBackColor
            // 
            this.ceBackColor.Caption = "BackColor";
            this.ceBackColor.ColumnEdit = this.colorEdit;
            this.ceBackColor.FieldName = "BackColor1";
            this.ceBackColor.Name = "ceBackColor";
            this.ceBackColor.Visible = true;
            this.ceBackColor.VisibleIndex = 2;
            // 
            // ceBold
            // 
            this.ceBold.Caption = "Bold";
            this.ceBold.ColumnEdit = this.checkEdit;
            this.ceBold.FieldName = "Bold";
            this.ceBold.Name = "ceBold";
            this.ceBold.Visible = true;
            this.ceBold.VisibleIndex = 3;
            // 
            // checkEdit
            // 
            this.checkEdit.AutoHeight = false;
            this.checkEdit.Name = "checkEdit";
            this.checkEdit.NullStyle = DevExpress.XtraEditors.Controls.StyleIndeterminate.Unchecked;
            // 
            // ceItalic
            // 
            this.ceItalic.Caption = "Italic";
            this.ceItalic.ColumnEdit = this.checkEdit;
            this.ceItalic.FieldName = "Italic";
            this.ceItalic.Name = "ceItalic";
            this.ceItalic.Visible = true;
            this.ceItalic.VisibleIndex = 4;
            // 
            // ceStrikeout
            // 
            this.ceStrikeout.Caption = "Strikeout";
            this.ceStrikeout.ColumnEdit = this.checkEdit;
            this.ceStrikeout.FieldName = "Strikeout";
            this.ceStrikeout.Name = "ceStrikeout";
            this.ceStrikeout.Visible = true;
            this.ceStrikeout.VisibleIndex = 5;
            // 
            // gridView2
            // 
            this.gridView2.GridControl = this.gcConfig;
            this.gridView2.Name = "gridView2";
            // 
            // panelControl
            // 
            this.panelControl.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.Style3D;
            this.panelControl.Controls.Add(this.chkOnlyShow);
            this.panelControl.Controls.Add(this.cmbEncoder);
            this.panelControl.Controls.Add(this.labelControl7);
            this.panelControl.Controls.Add(this.txtFormatName);
            this.panelControl.Controls.Add(this.txtMinName);
            this.panelControl.Controls.Add(this.labelControl6);
            this.panelControl.Controls.Add(this.labelControl5);
            this.panelControl.Controls.Add(this.labelControl3);
            this.panelControl.Controls.Add(this.chkImage);
            this.panelControl.Controls.Add(this.labelControl4);
            this.panelControl.Controls.Add(this.seNetSpeed);
            this.panelControl.Controls.Add(this.chkBOM);
            this.panelControl.Controls.Add(this.tempPathEdit);
            this.panelControl.Controls.Add(this.netPathEdit);
            this.panelControl.Controls.Add(this.labelControl2);
            this.panelControl.Controls.Add(this.labelControl1);
            this.panelControl.Controls.Add(this.btnCancel);
            this.panelControl.Controls.Add(this.btnSave);
            this.panelControl.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panelControl.Location = new System.Drawing.Point(0, 253);
            this.panelControl.Name = "panelControl";
            this.panelControl.Size = new System.Drawing.Size(689, 119);
            this.panelControl.TabIndex = 2;
            // 
            // cmbEncoder
            // 
            this.cmbEncoder.Location = new System.Drawing.Point(448, 61);
            this.cmbEncoder.Name = "cmbEncoder";
            this.cmbEncoder.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.cmbEncoder.Properties.Items.AddRange(new object[] {
            "utf-8",
            "gb2312"});
            this.cmbEncoder.Size = new System.Drawing.Size(85, 21);
            this.cmbEncoder.TabIndex = 26;
            this.cmbEncoder.Leave += new System.EventHandler(this.cmbEncoder_Leave);
            // 
            // labelControl7
            // 
            this.labelControl7.Location = new System.Drawing.Point(391, 64);
            this.labelControl7.Name = "labelControl7";
            this.labelControl7.Size = new System.Drawing.Size(49, 14);
            this.labelControl7.TabIndex = 25;
            this.labelControl7.Text = "Encoder:";
            // 
            // txtFormatName
            // 
            this.txtFormatName.Location = new System.Drawing.Point(94, 86);
            this.txtFormatName.Name = "txtFormatName";
            this.txtFormatName.Size = new System.Drawing.Size(290, 21);
            this.txtFormatName.TabIndex = 24;
            this.txtFormatName.Leave += new System.EventHandler(this.txtMinName_Leave);
            // 
            // txtMinName
            // 
            this.txtMinName.Location = new System.Drawing.Point(94, 61);
            this.txtMinName.Name = "txtMinName";
            this.txtMinName.Size = new System.Drawing.Size(290, 21);
            this.txtMinName.TabIndex = 23;
            this.txtMinName.Leave += new System.EventHandler(this.txtMinName_Leave);
            // 
            // labelControl6
            // 
            this.labelControl6.Location = new System.Drawing.Point(5, 89);
            this.labelControl6.Name = "labelControl6";
            this.labelControl6.Size = new System.Drawing.Size(77, 14);
            this.labelControl6.TabIndex = 21;
            this.labelControl6.Text = "Format Name:";
            // 
            // labelControl5
            // 
            this.labelControl5.Location = new System.Drawing.Point(5, 64);
            this.labelControl5.Name = "labelControl5";
            this.labelControl5.Size = new System.Drawing.Size(83, 14);
            this.labelControl5.TabIndex = 19;
            this.labelControl5.Text = "Minimize Name:";
            // 
            // labelControl3
            // 
            this.labelControl3.Location = new System.Drawing.Point(517, 33);
            this.labelControl3.Name = "labelControl3";
            this.labelControl3.Size = new System.Drawing.Size(16, 14);
            this.labelControl3.TabIndex = 18;
            this.labelControl3.Text = "k/s";
            // 
            // chkImage
            // 
            this.chkImage.Location = new System.Drawing.Point(574, 30);
            this.chkImage.Name = "chkImage";
            this.chkImage.Properties.Caption = "optimize Image";
            this.chkImage.Size = new System.Drawing.Size(111, 19);
            this.chkImage.TabIndex = 17;
            this.chkImage.CheckedChanged += new System.EventHandler(this.chkImage_CheckedChanged);
            // 
            // labelControl4
            // 
            this.labelControl4.Location = new System.Drawing.Point(407, 32);
            this.labelControl4.Name = "labelControl4";
            this.labelControl4.Size = new System.Drawing.Size(33, 14);
            this.labelControl4.TabIndex = 16;
            this.labelControl4.Text = "Delay:";
            // 
            // seNetSpeed
            // 
            this.seNetSpeed.EditValue = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.seNetSpeed.Location = new System.Drawing.Point(448, 28);
            this.seNetSpeed.Name = "seNetSpeed";
            this.seNetSpeed.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton()});
            this.seNetSpeed.Properties.Increment = new decimal(new int[] {
            2,
            0,
            0,
            0});
            this.seNetSpeed.Properties.IsFloatValue = false;
            this.seNetSpeed.Properties.Mask.EditMask = "n0";
            this.seNetSpeed.Properties.MaxValue = new decimal(new int[] {
            9999,
            0,
            0,
            0});
            this.seNetSpeed.Size = new System.Drawing.Size(65, 21);
            this.seNetSpeed.TabIndex = 15;
            // 
            // chkBOM
            // 
            this.chkBOM.Location = new System.Drawing.Point(574, 6);
            this.chkBOM.Name = "chkBOM";
            this.chkBOM.Properties.Caption = "Check BOM";
            this.chkBOM.Size = new System.Drawing.Size(111, 19);
            this.chkBOM.TabIndex = 11;
            this.chkBOM.CheckedChanged += new System.EventHandler(this.chkBOM_CheckedChanged);
            // 
            // tempPathEdit
            // 
            this.tempPathEdit.EditValue = "";
            this.tempPathEdit.Location = new System.Drawing.Point(74, 29);
            this.tempPathEdit.Name = "tempPathEdit";
            this.tempPathEdit.Properties.Appearance.BackColor = System.Drawing.Color.Transparent;
            this.tempPathEdit.Properties.Appearance.Options.UseBackColor = true;
            this.tempPathEdit.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.Simple;
            this.tempPathEdit.Size = new System.Drawing.Size(310, 21);
            this.tempPathEdit.TabIndex = 10;
            this.tempPathEdit.OpenLink += new DevExpress.XtraEditors.Controls.OpenLinkEventHandler(this.tempPathEdit_OpenLink);
            // 
            // netPathEdit
            // 
            this.netPathEdit.EditValue = "";
            this.netPathEdit.Location = new System.Drawing.Point(74, 5);
            this.netPathEdit.Name = "netPathEdit";
            this.netPathEdit.Properties.Appearance.BackColor = System.Drawing.Color.Transparent;
            this.netPathEdit.Properties.Appearance.Options.UseBackColor = true;
            this.netPathEdit.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.Simple;
            this.netPathEdit.Size = new System.Drawing.Size(310, 21);
            this.netPathEdit.TabIndex = 9;
            this.netPathEdit.OpenLink += new DevExpress.XtraEditors.Controls.OpenLinkEventHandler(this.netPathEdit_OpenLink);
            // 
            // labelControl2
            // 
            this.labelControl2.Location = new System.Drawing.Point(5, 32);
            this.labelControl2.Name = "labelControl2";
            this.labelControl2.Size = new System.Drawing.Size(61, 14);
            this.labelControl2.TabIndex = 8;
            this.labelControl2.Text = "TempPath:";
            // 
            // labelControl1
            // 
            this.labelControl1.Location = new System.Drawing.Point(7, 8);
            this.labelControl1.Name = "labelControl1";
            this.labelControl1.Size = new System.Drawing.Size(49, 14);
            this.labelControl1.TabIndex = 7;
            this.labelControl1.Text = "NetPath:";
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnCancel.Appearance.Options.UseFont = true;
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(622, 94);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(63, 22);
            this.btnCancel.TabIndex = 6;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // btnSave
            // 
            this.btnSave.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnSave.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnSave.Appearance.Options.UseFont = true;
            this.btnSave.Location = new System.Drawing.Point(568, 94);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(48, 22);
            this.btnSave.TabIndex = 5;
            this.btnSave.Text = "OK";
            this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
            // 
            // gcPath
            // 
            this.gcPath.Dock = System.Windows.Forms.DockStyle.Top;
            this.gcPath.Location = new System.Drawing.Point(0, 120);
            this.gcPath.MainView = this.gvPath;
            this.gcPath.Name = "gcPath";
            this.gcPath.Size = new System.Drawing.Size(689, 127);
            this.gcPath.TabIndex = 3;
            this.gcPath.UseEmbeddedNavigator = true;
            this.gcPath.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gvPath});
            // 
            // gvPath
            // 
            this.gvPath.Columns.AddRange(new DevExpress.XtraGrid.Columns.GridColumn[] {
            this.gcType,
            this.gcFileType,
            this.gcURL,
            this.gcPath1});
            this.gvPath.GridControl = this.gcPath;
            this.gvPath.GroupPanelText = "Auto Complete Config:";
            this.gvPath.Name = "gvPath";
            this.gvPath.OptionsBehavior.AllowAddRows = DevExpress.Utils.DefaultBoolean.True;
            this.gvPath.OptionsBehavior.AllowDeleteRows = DevExpress.Utils.DefaultBoolean.True;
            this.gvPath.OptionsCustomization.AllowColumnMoving = false;
            this.gvPath.OptionsCustomization.AllowFilter = false;
            this.gvPath.OptionsCustomization.AllowGroup = false;
            this.gvPath.OptionsMenu.EnableColumnMenu = false;
            this.gvPath.OptionsMenu.EnableFooterMenu = false;
            this.gvPath.OptionsMenu.EnableGroupPanelMenu = false;
            this.gvPath.OptionsMenu.ShowGroupSortSummaryItems = false;
            // 
            // gcType
            // 
            this.gcType.Caption = "Type";
            this.gcType.FieldName = "Type";
            this.gcType.Name = "gcType";
            this.gcType.OptionsColumn.AllowSize = false;
            this.gcType.Visible = true;
            this.gcType.VisibleIndex = 0;
            this.gcType.Width = 60;
            // 
            // gcFileType
            // 
            this.gcFileType.Caption = "FileType";
            this.gcFileType.FieldName = "FileType";
            this.gcFileType.Name = "gcFileType";
            this.gcFileType.OptionsColumn.AllowSize = false;
            this.gcFileType.Visible = true;
            this.gcFileType.VisibleIndex = 1;
            this.gcFileType.Width = 60;
            // 
            // gcURL
            // 
            this.gcURL.Caption = "URL";
            this.gcURL.FieldName = "URL";
            this.gcURL.Name = "gcURL";
            this.gcURL.Visible = true;
            this.gcURL.VisibleIndex = 2;
            this.gcURL.Width = 271;
            // 
            // gcPath1
            // 
            this.gcPath1.Caption = "Path";
            this.gcPath1.FieldName = "Path";
            this.gcPath1.Name = "gcPath1";
            this.gcPath1.Visible = true;
            this.gcPath1.VisibleIndex = 3;
            this.gcPath1.Width = 274;
            // 
            // chkOnlyShow
            // 
            this.chkOnlyShow.Location = new System.Drawing.Point(405, 6);
            this.chkOnlyShow.Name = "chkOnlyShow";
            this.chkOnlyShow.Properties.Caption = "Only Show Macth";
            this.chkOnlyShow.Size = new System.Drawing.Size(131, 19);
            this.chkOnlyShow.TabIndex = 27;
            this.chkOnlyShow.CheckedChanged += new System.EventHandler(this.chkOnlyShow_CheckedChanged);
            // 
            // EditConfig
            // 
            this.AcceptButton = this.btnSave;
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 14F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(689, 372);
            this.Controls.Add(this.gcPath);
            this.Controls.Add(this.panelControl);
            this.Controls.Add(this.gcConfig);
            this.Name = "EditConfig";
            this.Text = "Config Editor";
            ((System.ComponentModel.ISupportInitialize)(this.gcConfig)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gvConfig)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.colorEdit)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.checkEdit)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridView2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.panelControl)).EndInit();
            this.panelControl.ResumeLayout(false);
            this.panelControl.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.cmbEncoder.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtFormatName.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtMinName.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.chkImage.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.seNetSpeed.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.chkBOM.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.tempPathEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.netPathEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gcPath)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gvPath)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.chkOnlyShow.Properties)).EndInit();
            this.ResumeLayout(false);
        }


        /// <summary>
        /// Both grids bind to this DataSet; OK and Cancel accept or reject its pending changes.
        /// </summary>
        private DataSet m_ds = null;

        public EditConfig()
        {
            InitializeComponent();
            // The as cast gives null when the named resource is not an Icon.
            this.Icon = Config.GetResourceByName("Tree") as Icon;
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.MaximizeBox = false;

            //1.初始化配置数据源
            this.m_ds = DataHandle.ConfigDS;
            // Accepting here marks the start of this edit session, so a later RejectChanges on
            // Cancel undoes only edits made while this form is open, not older unaccepted ones.
            this.m_ds.AcceptChanges();
        }

        private void gcConfig_Load(object sender, System.EventArgs e)
        {
            // Each grid takes the whole DataSet and picks its table by DataMember, so both grids
            // share one set of pending changes.
            this.gcConfig.DataSource = this.m_ds;
            this.gcConfig.DataMember = "MatchShow";
            this.gcPath.DataSource = this.m_ds;
            this.gcPath.DataMember = "AddRule";
            // Keeps the text columns of the style table in step whenever a colour cell changes.
            this.m_ds.Tables["MatchShow"].ColumnChanged += new DataColumnChangeEventHandler(ConfigEdit_ColumnChanged);
            // The check boxes' CheckedChanged handlers were wired in InitializeComponent, so they
            // are already live while InitPath sets the boxes.
            this.InitPath();
        }

        /// <summary>
        /// Setting Checked here raises CheckedChanged when the value differs from the current
        /// state, which writes the same value back through SetValueByName.
        /// </summary>
        internal void InitPath()
        {
            // Both path boxes show the stored paths as link text; opening the link starts PathEdit
            // instead of following it.
            this.tempPathEdit.Text = Config.GetPath("TempPath");
            this.netPathEdit.Text = Config.GetPath("NetPath");

            // Setting keys are ConfigKeyType member names, so ConfigKeyType.MinName.ToString()
            // gives "MinName".
            string minName = Config.GetValue(ConfigKeyType.MinName.ToString());
            string formatName = Config.GetValue(ConfigKeyType.FormatName.ToString());
            this.txtMinName.Text = minName;
            this.txtFormatName.Text = formatName;
            this.cmbEncoder.Text = Config.GetValue(ConfigKeyType.Encoder.ToString());
            this.chkBOM.Checked = SessionControl.IsCheckBOM;
            this.chkImage.Checked = SessionControl.IsOptImage;
            this.chkOnlyShow.Checked = SessionControl.IsOnlyShow;
            // The spin editor is integer-only, with a step of 2 and a maximum of 9999;
            // InitializeComponent sets no minimum.
            this.seNetSpeed.Value = SessionControl.NetSpeed;
        }

        /// <summary>
        /// Each colour column ending in "1" has a text twin without the suffix. Picking red in
        /// "Color1" stores Color.Name, "Red", in "Color"; a non-named colour gives its ARGB hex.
        /// Writing the twin raises this event again, but its name matches neither branch, so it
        /// does not loop.
        /// </summary>
        private void ConfigEdit_ColumnChanged(object sender, DataColumnChangeEventArgs e)
        {
            string column = e.Column.ColumnName;
            if (column == "Color1" || column == "BackColor1")
            {
                // Dropping the final character finds the twin, so "BackColor1" becomes
                // "BackColor". The unboxing cast needs the cell to hold a System.Drawing.Color;
                // any other value, DBNull included, throws InvalidCastException.
                e.Row[column.Substring(0, column.Length - 1)] = ((System.Drawing.Color)e.Row[e.Column.ColumnName]).Name;
            }
        }

        private void btnSave_Click(object sender, System.EventArgs e)
        {
             // Only non-negative delays are stored; a negative entry leaves the stored NetSpeed as
             // it was.
             int netSpeed = Convert.ToInt32(this.seNetSpeed.Value);
             if (netSpeed >= 0)
             {
                 DataHandle.SetValueByName("NetSpeed", netSpeed.ToString());
             }
            // Grid edits are committed before the initialisers run. The name patterns and encoder
            // are saved after them, and SaveConfigData is called last.
            this.m_ds.AcceptChanges();
            DataHandle.InitSessionData();
            DataHandle.InitAddRuleData();
            UserData.InitPath();
            SessionControl.InitSessionConfig();

            // The name boxes are saved as they stand; a missing {filename} is handled only by
            // their Leave handler, which puts a default back.
            Config.SaveValue(ConfigKeyType.MinName.ToString(), this.txtMinName.Text);
            Config.SaveValue(ConfigKeyType.FormatName.ToString(), this.txtFormatName.Text);
            Config.SaveValue(ConfigKeyType.Encoder.ToString(), this.cmbEncoder.Text);

            DataHandle.SaveConfigData();

            this.Close();
        }

        /// <summary>
        /// btnCancel carries DialogResult.Cancel and is the form's CancelButton, so a click and the
        /// Esc key both arrive here.
        /// </summary>
        private void btnCancel_Click(object sender, System.EventArgs e)
        {
            // Only pending DataSet changes are reverted; values the check boxes already sent
            // through SetValueByName are not touched here.
            this.m_ds.RejectChanges();
            this.Close();
        }

        private void netPathEdit_OpenLink(object sender, DevExpress.XtraEditors.Controls.OpenLinkEventArgs e)
        {
            // Marking the event handled stops the hyperlink editor's own link handling, so only
            // the PathEdit window opens. It is shown non-modally, with the key, the current text
            // and this form.
            e.Handled = true;
            // EditValue starts as an empty string from the designer and later holds the text
            // InitPath set, so PathEdit receives the path currently shown.
            PathEdit pe = new PathEdit("NetPath", e.EditValue.ToString(), this);
            pe.Show();
        }

        private void tempPathEdit_OpenLink(object sender, DevExpress.XtraEditors.Controls.OpenLinkEventArgs e)
        {
            e.Handled = true;
            // Same flow as netPathEdit_OpenLink, keyed "TempPath".
            PathEdit pe = new PathEdit("TempPath", e.EditValue.ToString(), this);
            pe.Show();
        }

        private void chkBOM_CheckedChanged(object sender, EventArgs e)
        {
            // Applied on every toggle, without waiting for OK.
            DataHandle.SetValueByName("CheckBOM", this.chkBOM.Checked.ToString());
        }

        private void chkImage_CheckedChanged(object sender, EventArgs e)
        {
            // bool.ToString stores "True" or "False" under "OptImage"; InitPath's Checked
            // assignment also comes through here when it changes the state.
            DataHandle.SetValueByName("OptImage", this.chkImage.Checked.ToString());
        }

        private void chkOnlyShow_CheckedChanged(object sender, EventArgs e)
        {
            // Same immediate write, under "OnlyShow".
            DataHandle.SetValueByName("OnlyShow", this.chkOnlyShow.Checked.ToString());
        }

        /// <summary>
        /// Shared by both name boxes. The control name picks the default: in txtMinName, entering
        /// "app.js" without "{filename}" restores the MinName default and reports an error, while
        /// txtFormatName falls back to the FormatName default. The Contains checks are
        /// case-sensitive.
        /// </summary>
        private void txtMinName_Leave(object sender, EventArgs e)
        {
            // This handler is wired only to txtMinName and txtFormatName, so sender is a TextEdit
            // here.
            DevExpress.XtraEditors.TextEdit edit = sender as DevExpress.XtraEditors.TextEdit;
            if (!edit.Text.Contains("{filename}"))
            {
                // "txtMinName" contains "Min" and "txtFormatName" does not, so the control's
                // designer name chooses the default; renaming either control changes which branch
                // runs.
                if (edit.Name.Contains("Min"))
                {
                    edit.Text = Config.GetDefValue(ConfigKeyType.MinName.ToString());
                }
                else
                {
                    edit.Text = Config.GetDefValue(ConfigKeyType.FormatName.ToString());
                }

                // The box already holds the default when the error is reported.
                YUExceptionHandler.HandlerErr(new Exception("value must has {filename}!"));
            }
        }

        /// <summary>
        /// Only an empty encoder is replaced by the default; any other typed text, even one not in
        /// the list, is kept and saved on OK.
        /// </summary>
        private void cmbEncoder_Leave(object sender, EventArgs e)
        {
            string encoder = this.cmbEncoder.Text;
            if (string.IsNullOrEmpty(encoder))
            {
                // Clearing the box and leaving it restores the Encoder default; the drop-down list
                // offers utf-8 and gb2312.
                this.cmbEncoder.Text = Config.GetDefValue(ConfigKeyType.Encoder.ToString());
            }
        }


    }
}
