/*
 * Adds a Willow menu to the host application's main menu, placed just before the menu's former
 * last item. Its single entry, bound to Ctrl+W, switches the application's tab view to the tab
 * named "Willow".
 */
namespace QualeTor
{
    using Fiddler;
    using System;
    using System.Windows.Forms;

    internal class WillowUI
    {
        /// <summary>
        /// The last menu is cloned and removed, and the Willow menu is appended before the clone is
        /// re-added, which puts Willow in the second-to-last position.
        /// </summary>
        internal static void InitMenu(Menu.MenuItemCollection menuItems)
        {
            MenuItem toolWillow = WillowUI.GetToolBarItem("Main");
            MenuItem toolHelp = menuItems[menuItems.Count - 1].CloneMenu();
            menuItems.RemoveAt(menuItems.Count - 1);
            menuItems.Add(toolWillow);
            menuItems.Add(toolHelp);
            toolWillow.MenuItems.Add(WillowUI.GetToolBarItem("Willow"));
        }

        /// <summary>
        /// "Main" yields the top-level Willow menu with no handler, "Willow" yields the Ctrl+W
        /// entry that selects the tab, and any other name, including null, yields a blank item.
        /// </summary>
        internal static MenuItem GetToolBarItem(string name)
        {
            MenuItem item = new MenuItem();
            if (name != null)
            {
                if (name != "Main")
                {
                    if (name != "Willow")
                    {
                        return item;
                    }
                    item.Shortcut = Shortcut.CtrlW;
                    item.Text = "&To Willow";
                    item.Click += new EventHandler(WillowUI.mi_Click);
                    return item;
                }
                item.Text = "&Willow";
            }
            return item;
        }

        private static void mi_Click(object sender, EventArgs e)
        {
            FiddlerApplication.UI.tabsViews.SelectTab("Willow");
        }

        public static void AlertUser(string sTitle, string sMessage, ToolTipIcon type)
        {
        }
    }
}
