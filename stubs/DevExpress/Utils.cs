// Stand-in for DevExpress Utils (commercial WinForms controls, not available): the appearance
// settings and the menu items that the editors and the grid menu take, on plain WinForms.
using System;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Windows.Forms;

namespace DevExpress.Utils
{
    public enum DefaultBoolean { True, False, Default }

    // 各种 AddRange 的集合; 加入项时可通知所有者
    public class ItemCollection<T> : Collection<T>
    {
        internal Action m_changed;

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            if (m_changed != null)
                m_changed();
        }

        public void AddRange(T[] items)
        {
            foreach (T item in items)
            {
                Add(item);
            }
        }
    }

    // 外观: 字体与背景色, 只在 Options 打开时生效
    public class AppearanceObject
    {
        private AppearanceOptions m_options = new AppearanceOptions();

        public Font Font { get; set; }
        public Color BackColor { get; set; }
        public AppearanceOptions Options { get { return m_options; } }

        internal void ApplyTo(Control c)
        {
            if (m_options.UseFont && Font != null)
                c.Font = Font;
            if (m_options.UseBackColor)
                c.BackColor = BackColor;
        }
    }

    public class AppearanceOptions
    {
        public bool UseFont { get; set; }
        public bool UseBackColor { get; set; }
    }
}

namespace DevExpress.Utils.Menu
{
    // 菜单项: 不可用时点击无效
    public class DXMenuItem
    {
        public DXMenuItem(string caption)
        {
            Caption = caption;
            Enabled = true;
        }

        public string Caption { get; set; }
        public Image Image { get; set; }
        public object Tag { get; set; }
        public bool BeginGroup { get; set; }
        public bool Enabled { get; set; }
        public event EventHandler Click;

        internal void DoClick()
        {
            if (Enabled && Click != null)
                Click(this, EventArgs.Empty);
        }
    }
}
