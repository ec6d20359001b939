using System.Linq;
using Fenleno.Data;
using Torrevan.Data.Config;
using Torrevan.Data.Enum;
using Torrevan.ECS;
using Torrevan.UI;
using Unity.Entities;
using UnityEngine;
using Xunit;
using static Torrevan.Tests.GameBoot;

namespace Torrevan.Tests
{
    public class ProgressTests
    {
        static void Tap(Transform uiObject)
        {
            var p = uiObject.position;
            StandIn.Touchscreen.Tap(new Vector2(p.x, p.y));
            Frames(2);
        }

        [Fact]
        public void ExploreCards()
        {
            var w = Start();
            var bag = w.GetSingleton<BagData>();
            bag.AddBagItemData(w.entityManager, (BagItemData)"2,1,3,0,1");
            bag = w.GetSingleton<BagData>();
            bag.techPoint = 100; w.SetSingleton(bag);
            Frames(3);
            Tap(Object.FindObjectOfType<GSGame>().content.transform.Find("CardsButton"));
            Frames(30);
            var cards = UIMgr.Instance.GetPopPanel<PanelCards>();
            System.Console.WriteLine("cards " + (cards != null));
            System.Console.WriteLine($"found {cards.foundParent.childCount} notfound {cards.notFoundParent.childCount} locked {cards.lockedParent.childCount} '{cards.foundNumText.text}'");
            var first = cards.foundParent.GetChild(0).GetComponent<ItemCard>();
            System.Console.WriteLine($"first {first.nameText.text} {first.levelText.text} {first.progressNumText.text} pos {first.cardBtClick.transform.position}");
            Tap(first.cardBtClick.transform);
            Frames(30);
            var up = UIMgr.Instance.GetPopPanel<PanelCardUpgrade>();
            System.Console.WriteLine("up " + (up != null) + " " + up?.cardNameText.text + " " + up?.levelText.text + " bt " + up?.upgradeBt.activeInHierarchy + " pos " + up?.upgradeBt.transform.position);
            Tap(up.upgradeBt.transform);
            Frames(10);
            System.Console.WriteLine("after " + up.levelText.text + " success " + up.upgradeSuccess.activeSelf + " tech " + w.GetSingleton<BagData>().techPoint);
            lock (Log) System.IO.File.WriteAllLines("/tmp/q/cards.log", Log);
        }
    }
}
