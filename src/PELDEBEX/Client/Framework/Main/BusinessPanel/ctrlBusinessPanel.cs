using System;
using PELDEBEX.Client.Framework.Attributes;
using PELDEBEX.Client.Framework.Business;
using PELDEBEX.Client.Framework.Main.BusinessPanel.EventArgs;

namespace PELDEBEX.Client.Framework.Main.BusinessPanel
{
    /// <summary>
    /// The part of the shell's business panel that this program hosts: it prints the items it is asked to select
    /// </summary>
    [Module(ModuleKeys.Main_BusinessPanel_Modules_ctrlBusinessPanel)]
    public sealed class ctrlBusinessPanel : BaseClass
    {
        public ctrlBusinessPanel()
        {
            RegisterHandlers();
        }

        public override void RegisterHandlers()
        {
            base.RegisterHandlers();
            AddSupportedAction(ActionKeys.Main_BusinessPanel_SupportedKeys_SelectItems, OnSelectItems);
        }

        private System.EventArgs OnSelectItems(string key, object sender, System.EventArgs e)
        {
            SelectItemsArgs args = (SelectItemsArgs)e;
            foreach (IEntityItem item in args.Items)
                Console.WriteLine("Business panel: selected {0} {1} ({2})", args.EntityType, item.Name, item.PhoneNumber);
            return null;
        }
    }
}
