/*
 * Bag entry for tech points; on each language update its name label shows the configured tech
 * currency name.
 */
using Torrevan.Data.Enum;

namespace Torrevan.UI
{
    public class ItemTechPoints : ItemBagItem
    {
        public UnityEngine.UI.Text nameText;

        protected override void UpdateLanguageText()
        {
            nameText.text = TorrevanWorld.cfgData.GetItemString(TorrevanWorld.cfgData.GetItemCfgData(ItemType.Currency, ItemID.CURRENCY_TECH).NameKey);
        }
    }
}
