/*
 * Exercises the shop scene, with Collector preparing each user. Collector registers an account,
 * creates an Izarian hero, makes any purchases directly on the server, stores the session and
 * opens the main menu. The tests then buy through the UI and compare the gold and fragments shown,
 * the confirm box text and the popup with the user the server returns. They also cover the stone,
 * ability and ark tabs, a failing purchase, and the in-app store path, which runs through
 * SIS.IAPManager and reports in the ShopManager message window.
 */
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

namespace Dalnolin.Tests
{
    /// <summary>A new user with an Izarian hero, then its purchases made straight on the server,
    /// signed in and on the main menu.</summary>
    internal static class Collector
    {
        public static string Start(Play play, string name, params string[] buys)
        {
            string token = play.Account(name);
            Hero(play, token, name + "hero");
            foreach (string id in buys)
                play.Api("POST", "/shop/" + (id.StartsWith("ab-") ? "abilities/" : id.StartsWith("it-") ? "items/" : "arks/") + id + "/buy", new { }, token);
            play.SignIn(token);
            // With a stored session, GotoLogin goes straight to the main menu.
            play.Open("TapToStart").Do("tap GotoLogin");
            Assert.Equal("MainMenu", play.Scene);
            return token;
        }

        public static void Hero(Play play, string token, string name) =>
            play.Api("POST", "/characters", new { name, classId = "cls-izarian", skin = "0" }, token);

        public static JToken User(Play play, string token) => play.Api("GET", "/users", null, token).body;

        /// <summary>
        /// Takes the latest popup text recorded, so earlier popups in the same test don't match;
        /// Last throws if no popup was ever shown.
        /// </summary>
        public static string Popup(Play play) => play.Changes.Last(c => c.StartsWith("text PopupConfirm(Clone)/Panel_Content/Text_Popup:"));
    }

    public class ShopTests
    {
        const string Box = "Confirm_Box/Container/";

        [Fact]
        public void BuyingAnItemShowsTheNewGold()
        {
            using var play = new Play();
            string token = Collector.Start(play, "shopper");
            play.Do("tap OpenShop");
            Assert.Equal("500", play.Text("Gold"));
            Assert.Equal("5.00000000", play.Text("DALNOLIN"));
            Assert.Equal("IRON SWORD", play.Text("PanelItemDetails/Panel_Content/Item_Name"));
            play.Do("click PanelItemDetails/Panel_Content/Button_Buy_Item");
            Assert.Equal("Buy \"Iron sword\" for 100 gold.", play.Text(Box + "Description"));
            play.Do("click " + Box + "Button_Confirm");
            // 500 less the sword's 100 gold.
            Assert.Equal("400", play.Text("Gold"));
            Assert.Contains("Your purchase is complete.", Collector.Popup(play));
            Assert.Contains("it-iron-sword", Collector.User(play, token)["items"].Select(i => (string)i["id"]));
        }

        [Fact]
        public void TabsShowStonesAbilitiesAndArksAndAPurchaseCanFail()
        {
            using var play = new Play();
            string token = Collector.Start(play, "tabber");
            play.Do("tap OpenShop").Do("click ShopItemsGrid/9");
            Assert.Equal("MOON FRAGMENT", play.Text("PanelPocketDetails/Panel_Content/Item_Name"));
            Assert.Equal("+21 LIFE", play.Text("PanelPocketDetails/Panel_Content/Active/Health/Text"));
            Assert.Equal("+4 LIFE", play.Text("PanelPocketDetails/Panel_Content/Passive/Health/Text"));
            play.Do("click PanelPocketDetails/Panel_Content/Button_Buy_Item").Do("click " + Box + "Button_Confirm");
            // Buying the moon fragment spends all 500 gold, so the Gust purchase below fails for
            // funds.
            Assert.Equal("0", play.Text("Gold"));

            play.Do("tap GetAbilities");
            Assert.Equal("Gust", play.Text("PanelAbilityCard/Name Card Body/Name Card"));
            Assert.Equal("Enemy damage -2.", play.Text("PanelAbilityCard/Description Body/Description"));
            play.Do("click PanelAbilityCardBuy").Do("click " + Box + "Button_Confirm");
            Assert.Contains("You don't have enough funds.", Collector.Popup(play));

            play.Do("tap GetArks").Do("click ShopArkGrid/1");
            Assert.Equal("Buy \"Great ark\" for 1.2 fragments.", play.Text(Box + "Description"));
            play.Do("click " + Box + "Button_Close");
            // Closing moves the confirm box to x 2100 rather than removing it.
            Assert.Equal(2100, GameObject.Find("Confirm_Box").GetComponent<RectTransform>().anchoredPosition.x);
            play.Do("click ShopArkGrid/0");
            // Overwrites the selection with an id the server does not know, so the confirm fails
            // and no ark is added.
            Shop.selectedId = "ark-gone";
            play.Do("click " + Box + "Button_Confirm");
            Assert.Contains("Something went wrong.", Collector.Popup(play));
            Assert.Empty(Collector.User(play, token)["arks"]);
        }

        [Fact]
        public void TheStoreAnswersUnpaidAndAPaidArkReloadsTheUser()
        {
            using var play = new Play();
            string token = Collector.Start(play, "payer");
            // The in-app store is not available in this run, so the purchase shows a billing
            // message.
            play.Do("tap OpenShop").Do("buy ark_x1");
            Assert.Equal("Billing is not available.", play.Text("ShopManager/Message Window/Text"));
            // The ark is granted on the server first; then the store completion is triggered, so
            // the client reloads the user and shows the success text.
            play.Api("POST", "/shop/arks/ark-dalnolin/buy", new { }, token);
            SIS.IAPManager.CompletePurchaseForTest("ark_x1");
            play.Wait(0.1f);
            Assert.Equal("You bought 1 ark.", play.Text("ShopManager/Message Window/Text"));
            Assert.Single(new Dalnolin.Utils.UserStorage().RetrieveUserInfo().arks);
        }
    }
}
