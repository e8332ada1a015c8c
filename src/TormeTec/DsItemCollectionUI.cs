using Devdog.Rucksack.Items;
using Devdog.Rucksack.UI;

namespace TormeTec
{
    /// <summary>
    /// A window that shows one collection: the player's inventory or action bar (bound by name
    /// when the local player starts), or an open container (set by its enabler).
    /// </summary>
    public class DsItemCollectionUI : CollectionUIBase<IItemInstance>
    {
        /// <summary>
        /// Items dragged or switched out of this window's collection are logged as "+n name".
        /// </summary>
        public bool showPickupMessage;
    }
}
