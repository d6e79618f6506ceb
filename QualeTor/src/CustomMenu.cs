/*
 * Builds a DevExpress grid context menu whose items depend on the kind of row it was opened for.
 * The constructor creates every item once, each tagged with the name of a MenuActionType value.
 * CreateItems then chooses which items appear and which are enabled, based on the DDType passed in
 * and the copied table name held by KeyControl. A click passes the clicked item's tag string to
 * KeyControl.HandleMenuDown, so the tag names are what links this menu to the action handler.
 */
using System;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Menu;
using DevExpress.Utils.Menu;
using System.Drawing;
namespace QualeTor {
    public class CustomMenu : GridViewMenu {
        /// <summary>
        /// Stores the row kind and builds all items up front, so CreateItems only has to arrange
        /// them. Each tag is the enum name as a string, so MenuActionType.EditProject becomes
        /// "EditProject", which OnMenuItemClick forwards unchanged.
        /// </summary>
        public CustomMenu(GridView view, DDType ddType)
            : base(view) {
            this.ddType = ddType;
            // The Tree resource is cast to an Icon and turned into a bitmap. If the resource is of
            // another type, the as-cast yields null and the ToBitmap call throws.
            Image img = (Config.GetResourceByName("Tree") as System.Drawing.Icon).ToBitmap();
            // full keeps the first bitmap so it can be disposed once the 16x16 copy exists; from
            // here on img refers only to the resized copy.
            Image full = img;
            img = new Bitmap(img,16,16);
            full.Dispose();
            // Edit, delete, add, copy and paste items for projects, rules, hosts and extensions
            // load the same named icon resources; only the caption and tag differ.
            menuEditPro = CreateMenuItem(strEditPro, Config.GetResourceByName("edit") as Image, MenuActionType.EditProject.ToString(), false);
            menuDelPro = CreateMenuItem(strDeletePro, Config.GetResourceByName("delete") as Image, MenuActionType.DeleteProject.ToString(), false);
            menuAddPro = CreateMenuItem(strAddPro, Config.GetResourceByName("add") as Image, MenuActionType.AddProject.ToString(), false);
            menuCopyPro = CreateMenuItem(strCopyPro, Config.GetResourceByName("copy") as Image, MenuActionType.CopyProject.ToString(), false);
            menuPastePro = CreateMenuItem(strPastePro, Config.GetResourceByName("paste") as Image, MenuActionType.PasteProject.ToString(), false);
            menuExportPro = CreateMenuItem(strExportPro, Config.GetResourceByName("export") as Image, MenuActionType.ExportProject.ToString(), false);
            menuEditRule = CreateMenuItem(strEditRule, Config.GetResourceByName("edit") as Image, MenuActionType.EditRule.ToString(), false);
            menuDelRule = CreateMenuItem(strDelRule, Config.GetResourceByName("delete") as Image, MenuActionType.DeleteRule.ToString(), false);
            menuAddRule = CreateMenuItem(strAddRule, Config.GetResourceByName("add") as Image, MenuActionType.AddRule.ToString(), false);
            menuCopyRule = CreateMenuItem(strCopyRule, Config.GetResourceByName("copy") as Image, MenuActionType.CopyRule.ToString(), false);
            menuPasteRule = CreateMenuItem(strPasteRule, Config.GetResourceByName("paste") as Image, MenuActionType.PasteRule.ToString(), false);
            menuEditHost = CreateMenuItem(strEditHost, Config.GetResourceByName("edit") as Image, MenuActionType.EditHost.ToString(), false);
            menuDelHost = CreateMenuItem(strDelHost, Config.GetResourceByName("delete") as Image, MenuActionType.DeleteHost.ToString(), false);
            menuAddHost = CreateMenuItem(strAddHost, Config.GetResourceByName("add") as Image, MenuActionType.AddHost.ToString(), false);
            menuCopyHost = CreateMenuItem(strCopyHost, Config.GetResourceByName("copy") as Image, MenuActionType.CopyHost.ToString(), false);
            menuPasteHost = CreateMenuItem(strPasteHost, Config.GetResourceByName("paste") as Image, MenuActionType.PasteHost.ToString(), false);
            menuManHost = CreateMenuItem(strManHost, Config.GetResourceByName("manage") as Image, MenuActionType.ManHost.ToString(), false);
            menuEditExten = CreateMenuItem(strEditExten, Config.GetResourceByName("edit") as Image, MenuActionType.EditExten.ToString(), false);
            menuDelExten = CreateMenuItem(strDelExten, Config.GetResourceByName("delete") as Image, MenuActionType.DeleteExten.ToString(), false);
            menuAddExten = CreateMenuItem(strAddExten, Config.GetResourceByName("add") as Image, MenuActionType.AddExten.ToString(), false);
            menuCopyExten = CreateMenuItem(strCopyExten, Config.GetResourceByName("copy") as Image, MenuActionType.CopyExten.ToString(), false);
            menuPasteExten = CreateMenuItem(strPasteExten, Config.GetResourceByName("paste") as Image, MenuActionType.PasteExten.ToString(), false);
            menuConfig = CreateMenuItem(strConfig, Config.GetResourceByName("config") as Image, MenuActionType.Config.ToString(), false);
            // About is the one item whose image is the resized Tree bitmap rather than a named
            // resource.
            menuAbout = CreateMenuItem(strAbout, img, MenuActionType.About.ToString(), false);
        }

        /// <summary>
        /// Row kind this menu was built for. It is set only in the constructor, so one instance
        /// always takes the same branch of CreateItems.
        /// </summary>
        DDType ddType = DDType.None;
        /// <summary>
        /// Captions only show shortcut text; no key is bound here. Several captions share a
        /// shortcut, for example Ctrl+D for editing a project, rule, host and extension.
        /// </summary>
        string strEditPro = "Edit Project(Ctrl+D)";
        string strDeletePro = "Delete Project(Delete)";
        string strAddPro = "Add Project(Ctrl+P)";
        string strCopyPro = "Copy Project(Ctrl+C)";
        string strPastePro = "Paste Project(Ctrl+V)";
        string strExportPro = "Export Project";
        string strEditRule = "Edit Rule(Ctrl+D)";
        string strDelRule = "Delete Rule(Delete)";
        string strAddRule = "Add Rule(Ctrl+U)";
        string strCopyRule = "Copy Rule(Ctrl+C)";
        string strPasteRule = "Paste Rule(Ctrl+V)";
        string strEditHost = "Edit Host(Ctrl+D)";
        string strDelHost = "Delete Host(Delete)";
        string strAddHost = "Add Host(Ctrl+O)";
        string strCopyHost = "Copy Host(Ctrl+C)";
        string strPasteHost = "Paste Host(Ctrl+V)";
        string strManHost = "Manage Host";
        string strEditExten = "Edit Exten(Ctrl+D)";
        string strDelExten = "Delete Exten(Delete)";
        string strAddExten = "Add Exten(Ctrl+N)";
        string strCopyExten = "Copy Exten(Ctrl+C)";
        string strPasteExten = "Paste Exten(Ctrl+V)";
        string strConfig = "Config Willow...(Ctrl+G)";
        string strAbout = "About Willow...";
        /// <summary>
        /// Items are created once in the constructor, and every CreateItems call re-adds these same
        /// objects after clearing the list.
        /// </summary>
        DXMenuItem menuEditPro = null;
        DXMenuItem menuDelPro = null;
        DXMenuItem menuAddPro = null;
        DXMenuItem menuCopyPro = null;
        DXMenuItem menuPastePro = null;
        DXMenuItem menuExportPro = null;
        DXMenuItem menuEditRule = null;
        DXMenuItem menuDelRule = null;
        DXMenuItem menuAddRule = null;
        DXMenuItem menuCopyRule = null;
        DXMenuItem menuPasteRule = null;
        DXMenuItem menuEditHost = null;
        DXMenuItem menuDelHost = null;
        DXMenuItem menuAddHost = null;
        DXMenuItem menuCopyHost = null;
        DXMenuItem menuPasteHost = null;
        DXMenuItem menuManHost = null;
        DXMenuItem menuEditExten = null;
        DXMenuItem menuDelExten = null;
        DXMenuItem menuAddExten = null;
        DXMenuItem menuCopyExten = null;
        DXMenuItem menuPasteExten = null;
        DXMenuItem menuConfig = null;
        DXMenuItem menuAbout = null;


        /// <summary>
        /// Rebuilds the visible list on each call: project items first, then items for the current
        /// row kind, then Config and About. This method only ever sets Enabled to true. For
        /// example, a rule row enables Edit, Delete, Add and Copy Rule, and enables Paste Rule only
        /// when the copied table name is ResponseRule.
        /// </summary>
        protected override void CreateItems() {
            // Clearing first keeps repeated calls from listing the same item twice.
            this.Items.Clear();

            // The six project items are listed for every row kind, so the menu always starts the
            // same way; the branches below decide which of them are enabled.
            this.Items.Add(menuEditPro);
            this.Items.Add(menuDelPro);
            this.Items.Add(menuAddPro);
            this.Items.Add(menuCopyPro);
            this.Items.Add(menuPastePro);
            this.Items.Add(menuExportPro);

            // A project row gets the project actions plus adding or pasting children (rules,
            // hosts, extensions) and host management. Edit, Delete and Copy for children are not
            // listed here.
            if (ddType == DDType.DDProject) {
                menuEditPro.Enabled = true;
                menuDelPro.Enabled = true;
                menuAddPro.Enabled = true;
                menuCopyPro.Enabled = true;
                menuExportPro.Enabled = true;

                this.Items.Add(menuAddRule);
                this.Items.Add(menuPasteRule);
                this.Items.Add(menuAddHost);
                this.Items.Add(menuPasteHost);
                this.Items.Add(menuManHost);
                this.Items.Add(menuAddExten);
                this.Items.Add(menuPasteExten);

                menuAddRule.Enabled = true;
                menuAddHost.Enabled = true;
                menuAddExten.Enabled = true;
                menuManHost.Enabled = true;

                // Only one paste item is enabled, chosen by the LevelRelationType name KeyControl
                // recorded for the last copy; for example, a copied OverrideHost enables Paste
                // Host. Paste Project can only be enabled in this branch.
                if (KeyControl.CopyTableName != null) {
                    string tableName = KeyControl.CopyTableName;
                    if (tableName == LevelRelationType.OverrideHost.ToString()) {
                        menuPasteHost.Enabled = true;
                    } else if (tableName == LevelRelationType.ResponseRule.ToString()) {
                        menuPasteRule.Enabled = true;
                    } else if (tableName == LevelRelationType.Extension.ToString()) {
                        menuPasteExten.Enabled = true;
                    } else if (tableName == LevelRelationType.Project.ToString()) {
                        menuPastePro.Enabled = true;
                    }
                }
            } else if (ddType == DDType.DDRule) {
                // A rule row lists the rule items; among the project items only Add Project is
                // enabled.
                this.Items.Add(menuEditRule);
                this.Items.Add(menuDelRule);
                this.Items.Add(menuAddRule);
                this.Items.Add(menuCopyRule);
                this.Items.Add(menuPasteRule);

                menuAddPro.Enabled = true;
                menuEditRule.Enabled = true;
                menuDelRule.Enabled = true;
                menuAddRule.Enabled = true;
                menuCopyRule.Enabled = true;

                // Paste Rule needs a copied rule; a copied host, extension or project leaves it as
                // it is.
                if (KeyControl.CopyTableName != null && KeyControl.CopyTableName == LevelRelationType.ResponseRule.ToString()) {
                    menuPasteRule.Enabled = true;
                }
            } else if (ddType == DDType.DDHost) {
                // Host rows also get Manage Host, as project rows do, and Paste Host needs a
                // copied OverrideHost.
                this.Items.Add(menuEditHost);
                this.Items.Add(menuDelHost);
                this.Items.Add(menuAddHost);
                this.Items.Add(menuCopyHost);
                this.Items.Add(menuPasteHost);
                this.Items.Add(menuManHost);

                menuAddPro.Enabled = true;
                menuEditHost.Enabled = true;
                menuDelHost.Enabled = true;
                menuAddHost.Enabled = true;
                menuCopyHost.Enabled = true;
                menuManHost.Enabled = true;

                if (KeyControl.CopyTableName != null && KeyControl.CopyTableName == LevelRelationType.OverrideHost.ToString()) {
                    menuPasteHost.Enabled = true;
                }
            } else if (ddType == DDType.DDExten) {
                // Extension rows follow the rule-row pattern: their own items, Add Project, and
                // paste only when an Extension was copied.
                this.Items.Add(menuEditExten);
                this.Items.Add(menuDelExten);
                this.Items.Add(menuAddExten);
                this.Items.Add(menuCopyExten);
                this.Items.Add(menuPasteExten);

                menuAddPro.Enabled = true;
                menuEditExten.Enabled = true;
                menuDelExten.Enabled = true;
                menuAddExten.Enabled = true;
                menuCopyExten.Enabled = true;
                if (KeyControl.CopyTableName != null && KeyControl.CopyTableName == LevelRelationType.Extension.ToString()) {
                    menuPasteExten.Enabled = true;
                }
            } else {
                // Any other DDType value, including None, enables only Add Project, which leaves
                // just the project items, Config and About in the list.
                menuAddPro.Enabled = true;
            }

            // Config and About close every variant of the menu and are always enabled.
            this.Items.Add(menuConfig);
            this.Items.Add(menuAbout);

            menuConfig.Enabled = true;
            menuAbout.Enabled = true;
        }

        /// <summary>
        /// Forwards the clicked item's tag, the MenuActionType name set in the constructor, to
        /// KeyControl. Any exception raised while handling it goes to
        /// YUExceptionHandler.HandlerErr; this includes a null item or tag, because the dereference
        /// is inside the try.
        /// </summary>
        protected override void OnMenuItemClick(object sender, EventArgs e) {
            DXMenuItem item = sender as DXMenuItem;
            try {
                KeyControl.HandleMenuDown(item.Tag.ToString());
            } catch (Exception err) {
                YUExceptionHandler.HandlerErr(err);
            }

        }
    }
}
