using System.Linq;
using Xunit;

namespace Dalnolin.Tests
{
    public class MarketTests
    {
        /// <summary>
        /// Label that shows the amount typed into the price popup; the tests read it after each
        /// step button.
        /// </summary>
        const string Price = "PlaceBuyPrice/Placing_Bet_Container/Fragment_Amount";

        [Fact]
        public void AnObjectPutOnSaleIsBoughtByAnotherUser()
        {
            using var play = new Play();
            string seller = Collector.Start(play, "seller", "ab-gust");
            // SetUserObjects switches the grid to the user's own objects, so Grid/0 is the Gust
            // just bought and ButtonAbility opens the price popup for it.
            play.Do("tap OpenMarket").Do("tap SetUserObjects").Do("click Grid/0").Do("click ButtonAbility");
            // Starting from 0, the three steps give 1, then 1.1, then 2.2.
            play.Do("tap IncreaseDalnolinAmountInOne").Do("tap IncreaseDalnolinAmountInOneDecimal").Do("tap MultiplyDalnolinAmountByTwo");
            Assert.Equal("2.2", play.Text(Price));
            play.Do("click PlacePriceButton");
            Assert.Contains("now for sale", Collector.Popup(play));
            var order = play.Api("GET", "/market").body.Single();
            // 2.2 fragments stored as 2.2 × 10^8.
            Assert.Equal(220000000, (long)order["sellPrice"]);

            string buyer = Collector.Start(play, "buyer");
            play.Do("tap OpenMarket").Do("click Grid/0");
            Assert.Equal("Gust", play.Text("PanelAbilityCard/Name Card Body/Name Card"));
            play.Do("click ButtonAbility");
            Assert.Equal("Buy \"Gust\" for 2.2 fragments.", play.Text("Confirm_Box/Description"));
            play.Do("click Confirm_Box/Button_Confirm");
            Assert.Contains("Your purchase is complete.", Collector.Popup(play));
            // The buyer starts with 5 fragments, as the shop tests show for a new user, and pays
            // 2.2, which leaves 2.8.
            Assert.Equal("2.80000000", play.Text("DALNOLIN"));
            // The seller's 5 fragments plus the 2.2 paid make 7.2, stored as 720000000.
            Assert.Equal(720000000, (long)Collector.User(play, seller)["fragments"]);
            var sold = play.Api("GET", "/notifications", null, seller).body.Single();
            Assert.Equal("MSG_OBJ_SOLD", (string)sold["type"]);
        }

        [Fact]
        public void ThePricePopupStaysBetweenZeroAnd999999()
        {
            using var play = new Play();
            Collector.Start(play, "pricer", "ab-gust");
            play.Do("tap OpenMarket").Do("tap SetUserObjects").Do("click Grid/0").Do("click ButtonAbility");
            // Decreasing from 0 is held at 0 and does not go negative.
            play.Do("tap DecreaseDalnolinAmountInOne");
            Assert.Equal("0", play.Text(Price));
            // A tenth up and a tenth down return to 0, and halving 0 stays 0.
            play.Do("tap IncreaseDalnolinAmountInOneDecimal").Do("tap DecreaseDalnolinAmountInOneDecimal").Do("tap DivideDalnolinAmountByTwo");
            Assert.Equal("0", play.Text(Price));
            // Writes the label directly, to reach a large start value without thousands of taps.
            UnityEngine.GameObject.Find("PlaceBuyPrice").transform.Find("Placing_Bet_Container/Fragment_Amount").GetComponent<UnityEngine.UI.Text>().text = "600000";
            // Doubling 600000 would give 1200000; the popup caps it at 999999, and a further step
            // of one stays there.
            play.Do("tap MultiplyDalnolinAmountByTwo");
            Assert.Equal("999999", play.Text(Price));
            play.Do("tap IncreaseDalnolinAmountInOne");
            Assert.Equal("999999", play.Text(Price));
        }

        [Fact]
        public void OwnOrdersAreCancelledOnceAndOthersNeedFunds()
        {
            using var play = new Play();
            string other = play.Account("otherone");
            Collector.Hero(play, other, "Otherhero");
            // The other user buys an iron sword and lists it for 9 fragments, more than the
            // owner's 5, so the owner's attempt to buy it below fails for funds.
            play.Api("POST", "/shop/items/it-iron-sword/buy", new { }, other);
            play.Api("POST", "/market", new { objectId = "it-iron-sword", type = "items", sellPrice = 900000000 }, other);
            // Three ability orders at 1 fragment each, which with the sword make four orders on
            // the market.
            string owner = Collector.Start(play, "owner", "ab-gust", "ab-ward", "ab-jolt");
            foreach (string id in new[] { "ab-gust", "ab-ward", "ab-jolt" })
                play.Api("POST", "/market", new { objectId = id, type = "abilities", sellPrice = 100000000 }, owner);
            play.Do("tap OpenMarket");
            Assert.Equal("IRON SWORD", play.Text("PanelItems/Panel_Content/Item_Name"));
            play.Do("click PanelItems/Panel_Content/Button_Buy_Item").Do("click Confirm_Box/Button_Confirm");
            Assert.Contains("You don't have enough funds.", Collector.Popup(play));

            // Grid/1 is one of the owner's ability orders; selecting it hides the item panel and
            // labels the action button DELETE instead of buy.
            play.Do("click Grid/1");
            Assert.Equal("active PanelItems: hidden", play.Changes.Last(c => c.StartsWith("active PanelItems:")));
            Assert.Equal("DELETE", play.Text("ButtonAbility/Text"));
            play.Do("click ButtonAbility").Do("click Confirm_Box/Button_Confirm");
            Assert.Contains("Your order was removed", Collector.Popup(play));
            // Four orders less the one removed.
            Assert.Equal(3, play.Api("GET", "/market").body.Count());

            play.Do("click Grid/1").Do("click ButtonAbility");
            // While the owner's delete box is open, the other user buys one of the owner's orders
            // on the server, so the confirm that follows finds no order.
            play.Api("POST", "/market/" + (string)play.Api("GET", "/market").body[1]["id"] + "/buy", new { }, other);
            play.Do("click Confirm_Box/Button_Confirm");
            Assert.Contains("Nothing was found.", Collector.Popup(play));

            // The delete box stays open while another user's order is picked.
            play.Do("click Grid/1").Do("click ButtonAbility").Do("click Grid/0");
            play.Do("click Confirm_Box/Button_Confirm");
            Assert.Contains("This order is not yours.", Collector.Popup(play));
        }

        [Fact]
        public void AStoneAfterAWeaponShowsOnlyThePocketPanel()
        {
            using var play = new Play();
            // The sword is bought first, so it is Grid/0 and fills PanelItems when the user's
            // objects open; the stone is Grid/1.
            Collector.Start(play, "stoner", "it-iron-sword", "it-life-stone");
            play.Do("tap OpenMarket").Do("tap SetUserObjects");
            Assert.Equal("IRON SWORD", play.Text("PanelItems/Panel_Content/Item_Name"));
            play.Do("click Grid/1");
            Assert.Equal("LIFE STONE", play.Text("PanelItemsPocket/Panel_Content/Item_Name"));
            // Selecting the stone must also hide the item panel that the sword left open.
            Assert.Equal("active PanelItems: hidden", play.Changes.Last(c => c.StartsWith("active PanelItems:")));
        }

        [Fact]
        public void AnEquippedObjectCannotBeSold()
        {
            using var play = new Play();
            string token = Collector.Start(play, "wielder", "it-iron-sword");
            // Equips the sword by writing the hero's items directly on the server.
            play.Api("PUT", "/characters/" + (string)Collector.User(play, token)["characterId"], new { items = new[] { "it-iron-sword" } }, token);
            // Restarting from TapToStart reloads the user, so the market sees the sword as
            // equipped.
            play.Open("TapToStart").Do("tap GotoLogin").Do("tap OpenMarket").Do("tap SetUserObjects");
            // With its only object equipped, the user's default list is empty.
            Assert.Equal("You have no objects to sell.", play.Text("NoOrders"));
            // CheckboxActive brings equipped objects into the grid; trying to sell one opens the
            // confirm box with a refusal instead of a price.
            play.Do("click CheckboxActive").Do("click Grid/0").Do("click PanelItems/Panel_Content/Button_Buy_Item");
            Assert.Equal("Equipped objects cannot be sold.", play.Text("Confirm_Box/Description"));
        }
    }
}
