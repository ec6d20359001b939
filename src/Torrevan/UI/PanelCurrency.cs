/*
 * Shows gold, tech points and diamonds from the bag singleton. The texts are written on Awake, and
 * afterwards only in a LateUpdate where the currency dirty flag is set.
 */
using Torrevan.Common;
using Torrevan.ECS;
using UnityEngine;
using UnityEngine.UI;
using Fenleno.Data;
using Fenleno.Utils;

// 货币面板
namespace Torrevan.UI
{
    public class PanelCurrency : PanelBase
    {
        public Text goldText, techText, diamondText;

        public GameObject diamondNode;

        private void Awake()
        {
            RefreshCurrency(true);
        }

        private void LateUpdate()
        {
            RefreshCurrency();
        }

        private void RefreshCurrency(bool isForce = false)
        {
            // Does nothing until the world exists, so an early Awake leaves the texts unset until
            // the next dirty frame.
            if (TorrevanWorld == null || TorrevanWorld.world == null) return;

            var bagData = TorrevanWorld.GetSingleton<BagData>();
            if (bagData.isCurrencyDirty | isForce)
            {
                goldText.text = bagData.gold.ToString();
                techText.text = bagData.techPoint.ToString();
                diamondText.text = bagData.diamond.ToString();
            }
        }

        public void OnDiamondBtnClick()
        {
            // Publish builds never open the cheat panel.
            if (CommonEnv.Environment == Environment.Publish) return;
            Singleton<UIMgr>.Instance.AddPanelAsync<PanelCheat>(null);
        }
    }
}
