// Stand-in for DevExpress XtraEditors (commercial WinForms controls, not available): form,
// button, label, panel and the text, check, combo, spin and hyperlink editors, each built on the
// matching WinForms control; each editor's Properties (a repository item) carries its settings.
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;

namespace DevExpress.XtraEditors.Controls
{
    public enum ButtonPredefines { Combo }
    public enum BorderStyles { Default, Simple, Style3D }
    // 空值 (DBNull) 的复选框显示为未选中
    public enum StyleIndeterminate { Unchecked }

    public class EditorButton
    {
        public EditorButton(ButtonPredefines kind = ButtonPredefines.Combo)
        {
            Kind = kind;
        }

        public ButtonPredefines Kind { get; set; }
    }

    public class OpenLinkEventArgs : EventArgs
    {
        public OpenLinkEventArgs(object editValue)
        {
            EditValue = editValue;
        }

        public object EditValue { get; set; }
        public bool Handled { get; set; }
    }

    public delegate void OpenLinkEventHandler(object sender, OpenLinkEventArgs e);
}

namespace DevExpress.XtraEditors.Repository
{
    #region Repository items

    // 编辑器的属性集; 属性变化时通知所属编辑器重新套用
    public class RepositoryItem : ISupportInitialize
    {
        private AppearanceObject m_appearance = new AppearanceObject();
        internal Action m_apply;

        public string Name { get; set; }
        public bool AutoHeight { get; set; } = true;
        public BorderStyles BorderStyle { get; set; }
        public AppearanceObject Appearance { get { return m_appearance; } }

        protected void Changed()
        {
            if (m_apply != null)
                m_apply();
        }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
            Changed();
        }
    }

    public class MaskProperties
    {
        public string EditMask { get; set; }
    }

    public class RepositoryItemTextEdit : RepositoryItem
    {
        private MaskProperties m_mask = new MaskProperties();
        public MaskProperties Mask { get { return m_mask; } }
    }

    public class RepositoryItemButtonEdit : RepositoryItemTextEdit
    {
        private ItemCollection<EditorButton> m_buttons = new ItemCollection<EditorButton>();
        public ItemCollection<EditorButton> Buttons { get { return m_buttons; } }
    }

    public class RepositoryItemComboBox : RepositoryItemButtonEdit
    {
        private ItemCollection<object> m_items = new ItemCollection<object>();
        public ItemCollection<object> Items { get { return m_items; } }
    }

    public class RepositoryItemSpinEdit : RepositoryItemButtonEdit
    {
        private decimal m_increment = 1, m_max;
        private bool m_isFloat = true;

        public decimal Increment { get { return m_increment; } set { m_increment = value; Changed(); } }
        // 下限为 0; MaxValue 为 0 时不限范围
        public decimal MaxValue { get { return m_max; } set { m_max = value; Changed(); } }
        public bool IsFloatValue { get { return m_isFloat; } set { m_isFloat = value; Changed(); } }
    }

    public class RepositoryItemHyperLinkEdit : RepositoryItemButtonEdit
    {
    }

    // 表格中的颜色列: 从已命名颜色中选择
    public class RepositoryItemColorEdit : RepositoryItemButtonEdit
    {
        public bool ShowColorDialog { get; set; }
        public bool ShowCustomColors { get; set; }
        public bool ShowSystemColors { get; set; }
    }

    public class RepositoryItemCheckEdit : RepositoryItem
    {
        private string m_caption = "";

        public string Caption { get { return m_caption; } set { m_caption = value; Changed(); } }
        public StyleIndeterminate NullStyle { get; set; }
    }

    #endregion
}

namespace DevExpress.XtraEditors
{
    #region Form, button, label, panel

    public class XtraForm : Form
    {
    }

    public class SimpleButton : Button
    {
        private AppearanceObject m_appearance = new AppearanceObject();
        public AppearanceObject Appearance { get { return m_appearance; } }

        protected override void OnCreateControl()
        {
            m_appearance.ApplyTo(this);
            base.OnCreateControl();
        }
    }

    public class LabelControl : Label
    {
        public LabelControl()
        {
            AutoSize = true;
        }
    }

    public class PanelControl : Panel, ISupportInitialize
    {
        public new BorderStyles BorderStyle
        {
            get { return m_border; }
            set
            {
                m_border = value;
                base.BorderStyle = value == BorderStyles.Style3D ? System.Windows.Forms.BorderStyle.Fixed3D
                    : value == BorderStyles.Simple ? System.Windows.Forms.BorderStyle.FixedSingle : System.Windows.Forms.BorderStyle.None;
            }
        }

        public void BeginInit() { }
        public void EndInit() { }

        private BorderStyles m_border = BorderStyles.Default;
    }

    #endregion

    #region Editors

    public class TextEdit : TextBox
    {
        private RepositoryItemTextEdit m_properties = new RepositoryItemTextEdit();

        public RepositoryItemTextEdit Properties { get { return m_properties; } }
    }

    public class CheckEdit : CheckBox
    {
        private RepositoryItemCheckEdit m_properties = new RepositoryItemCheckEdit();

        public CheckEdit()
        {
            m_properties.m_apply = delegate { Text = m_properties.Caption; };
        }

        public RepositoryItemCheckEdit Properties { get { return m_properties; } }
    }

    public class ComboBoxEdit : ComboBox
    {
        private RepositoryItemComboBox m_properties = new RepositoryItemComboBox();

        public ComboBoxEdit()
        {
            m_properties.Items.m_changed = LoadItems;
        }

        public RepositoryItemComboBox Properties { get { return m_properties; } }

        // 列表项取自 Properties.Items, 保留已输入的文字
        private void LoadItems()
        {
            string text = Text;
            Items.Clear();
            foreach (object o in m_properties.Items)
            {
                Items.Add(o);
            }
            Text = text;
        }
    }

    public class SpinEdit : NumericUpDown
    {
        private RepositoryItemSpinEdit m_properties = new RepositoryItemSpinEdit();

        public SpinEdit()
        {
            m_properties.m_apply = ApplyProperties;
            ApplyProperties();
        }

        public RepositoryItemSpinEdit Properties { get { return m_properties; } }
        public object EditValue { get { return Value; } set { Value = Convert.ToDecimal(value); } }

        // 超出范围的值取边界
        public new decimal Value
        {
            get { return base.Value; }
            set { base.Value = Math.Max(Minimum, Math.Min(Maximum, value)); }
        }

        private void ApplyProperties()
        {
            bool unbounded = m_properties.MaxValue == 0;
            Minimum = unbounded ? -999999999 : 0;
            Maximum = unbounded ? 999999999 : m_properties.MaxValue;
            Increment = m_properties.Increment;
            DecimalPlaces = m_properties.IsFloatValue ? 2 : 0;
        }
    }

    // 链接形式的路径; 点击时先交给 OpenLink, 未处理则直接打开
    public class HyperLinkEdit : LinkLabel
    {
        private RepositoryItemHyperLinkEdit m_properties = new RepositoryItemHyperLinkEdit();

        public RepositoryItemHyperLinkEdit Properties { get { return m_properties; } }
        public object EditValue { get { return Text; } set { Text = value == null ? "" : value.ToString(); } }
        public event OpenLinkEventHandler OpenLink;

        protected override void OnCreateControl()
        {
            m_properties.Appearance.ApplyTo(this);
            if (m_properties.BorderStyle != BorderStyles.Default)
                BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            base.OnCreateControl();
        }

        protected override void OnLinkClicked(LinkLabelLinkClickedEventArgs e)
        {
            base.OnLinkClicked(e);
            OpenLinkEventArgs args = new OpenLinkEventArgs(EditValue);
            if (OpenLink != null)
                OpenLink(this, args);
            if (!args.Handled && args.EditValue != null && args.EditValue.ToString().Length > 0)
                Process.Start(args.EditValue.ToString());
        }
    }

    #endregion
}
