/*
 * Carries an entity type and its items to the business panel's SelectItems action, which casts e
 * to this type and prints each item.
 */
using PELDEBEX.Client.Framework.Business;
using PELDEBEX.ServerCluster.Common;

namespace PELDEBEX.Client.Framework.Main.BusinessPanel.EventArgs
{
    /// <summary>
    /// The items the business panel selects
    /// </summary>
    public class SelectItemsArgs : System.EventArgs
    {
        public SelectItemsArgs(EntityType entityType, IEntityItem[] items)
        {
            EntityType = entityType;
            Items = items;
        }

        public EntityType EntityType { get; private set; }
        public IEntityItem[] Items { get; private set; }
    }
}
