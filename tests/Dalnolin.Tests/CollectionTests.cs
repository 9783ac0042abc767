/*
 * Covers the collection screens (items, pockets, abilities and arks) reached through
 * Collector.Start, plus the hero tiles that choose which hero they edit. Results are checked both
 * on screen and in the user returned by Collector.User, whose item and ability lists Ids turns
 * into id arrays. Two helpers stage accounts with two heroes. TwoHeroes buys duplicate abilities
 * before the heroes exist. PickTheOtherHero leaves the shown hero apart from the stored default by
 * pointing DALNOLIN_API_URL at an unserved path while the tile is clicked. The same URL swap makes
 * a user fetch fail after an ark opens.
 */
using System;
using System.Linq;
using DalnolinPlayer;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Dalnolin.Tests
{
    public class CollectionTests
    {
        /// <summary>
        /// Path prefix of the item detail panel, joined to child names in the item tests.
        /// </summary>
        const string Item = "PanelItemDetail/Panel_Content/";

        /// <summary>
        /// Takes each entry's id, in order, so the tests can compare whole lists with Assert.Equal.
        /// </summary>
        static string[] Ids(JToken list) => list.Select(x => (string)x["id"]).ToArray();

        /// <summary>An account with two heroes, First and Second. Bought before the heroes: the second
        /// hero takes the second copies of Gust and Ward.</summary>
        static string TwoHeroes(Play play, string name)
        {
            string token = play.Account(name);
            // Each id is bought once per entry here, so Gust and Ward are owned twice.
            foreach (string id in new[] { "gust", "gust", "ward", "ward", "jolt", "sand-fang" })
                play.Api("POST", "/shop/abilities/ab-" + id + "/buy", new { }, token);
            Collector.Hero(play, token, "First");
            Collector.Hero(play, token, "Second");
            return token;
        }

        /// <summary>Two heroes, Second the default wearing the iron sword; First is picked in the menu
        /// while the server refuses the switch, so First is shown and Second stays the stored default.</summary>
        static string PickTheOtherHero(Play play, string name)
        {
            string token = TwoHeroes(play, name);
            play.Api("POST", "/shop/items/it-iron-sword/buy", new { }, token);
            string second = (string)Collector.User(play, token)["characters"][1]["id"];
            play.Api("PUT", "/characters/" + second, new { items = new[] { "it-iron-sword" } }, token);
            // Second becomes the stored default before sign-in.
            play.Api("PUT", "/users", new { characterId = second }, token);
            play.SignIn(token);
            play.Open("TapToStart").Do("tap GotoLogin");
            // With the URL pointing at a path the server does not serve, the switch to First fails
            // on the server, but the click still shows First.
            Environment.SetEnvironmentVariable("DALNOLIN_API_URL", play.Url + "/gone");
            play.Do("click Grid/0");
            // Restored straight away, because every later Api call reads the same variable.
            Environment.SetEnvironmentVariable("DALNOLIN_API_URL", play.Url);
            return token;
        }

        [Fact]
        public void ItemsEquipsAWeaponAndSellsAStone()
        {
            using var play = new Play();
            string token = Collector.Start(play, "equipper", "it-iron-sword", "it-life-stone");
            // Row 1 of the items grid is the iron sword, and equipping it saves the weapon to
            // character 0.
            play.Do("tap GoToItems").Do("click grid/1");
            Assert.Equal("IRON SWORD", play.Text(Item + "Item_Name"));
            play.Do("click " + Item + "Button_Equip_Item");
            Assert.Equal(new[] { "it-iron-sword" }, Ids(Collector.User(play, token)["characters"][0]["items"]));
            play.Do("click " + Item + "Button_Sell_Item");
            // Selling the now equipped sword is refused.
            Assert.Contains("Equipped objects cannot be sold.", Collector.Popup(play));

            play.Do("tap GetPockets");
            Assert.Equal("+2 LIFE", play.Text("PanelPocketDetail/Panel_Content/Passive/Health/Text"));
            play.Do("click PanelPocketDetail/Panel_Content/Button_Sell_Item");
            // Selling the stone goes through a confirm box naming its price of 70.
            Assert.Equal("Sell \"Life stone\" for 70 gold.", play.Text("Confirm_Box/Container/Description"));
            play.Do("click Confirm_Box/Container/Button_Confirm");
            Assert.Contains("You received 70 gold", Collector.Popup(play));
            // 320 after the sale means 250 before it.
            Assert.Equal(320, (int)Collector.User(play, token)["gold"]);
            play.Do("tap GoBack").Do("wait 0.1");
            Assert.Equal("MainMenu", play.Scene);
        }

        [Fact]
        public void ItemsFilterByClassAndRefuseAnotherClassesWeapon()
        {
            using var play = new Play();
            Collector.Start(play, "filterer", "it-oak-staff");
            play.Do("tap GoToItems");
            // The class filter is on when the screen opens, so the grid holds a single item card,
            // the only one for the hero's class.
            Assert.Equal("Only for Izarian", play.Text("CheckboxActive/CheckboxActive 1"));
            // Assert.Single counts only children named PanelItem(Clone), so other children of the
            // grid do not count.
            Assert.Single(Commands.Resolve("grid").transform.Cast<Transform>(), c => c.name == "PanelItem(Clone)");
            // Turning the filter off shows the oak staff, which equipping then refuses by class.
            play.Do("click CheckboxActive").Do("click grid/1");
            Assert.Equal("OAK STAFF", play.Text(Item + "Item_Name"));
            play.Do("click " + Item + "Button_Equip_Item");
            Assert.Contains("This item is not for your hero's class.", Collector.Popup(play));
        }

        [Fact]
        public void ItemsOpenedWithNoHeroPickedSaveToTheDefaultHero()
        {
            using var play = new Play();
            string token = Collector.Start(play, "fallback", "it-iron-sword");
            // With no hero id held, equipping falls back to the first character, which is where
            // the sword is expected.
            Dalnolin.Utils.CharacterIDHolder.id = null;
            play.Do("tap GoToItems").Do("click grid/1").Do("click " + Item + "Button_Equip_Item");
            Assert.Equal(new[] { "it-iron-sword" }, Ids(Collector.User(play, token)["characters"][0]["items"]));
        }

        [Fact]
        public void ItemsOfAHeroThatIsNotTheDefaultCountTheDefaultsCopies()
        {
            using var play = new Play();
            PickTheOtherHero(play, "lender");
            play.Do("tap GoToItems");
            // The badge reads 1/2 for the first copy of the sword, which the default hero wears,
            // and equipping it on the shown hero is refused.
            Assert.Equal("1/2", play.Text("grid/0/Badge/Number"));
            play.Do("click grid/1").Do("click " + Item + "Button_Equip_Item");
            Assert.Contains("already equipped on another hero", Collector.Popup(play));
        }

        [Fact]
        public void AbilitiesBuildAnEightAbilityLoadoutWithinItsCost()
        {
            using var play = new Play();
            string token = Collector.Start(play, "builder", "ab-gust");
            play.Do("tap GoToAbilities");
            // The starting loadout costs 104 of 120.
            Assert.Equal("Cost: 104/120", play.Text("totalCostText"));
            // Taking grid 0 off leaves seven abilities, so GoBack is refused until an eighth is
            // added.
            play.Do("click grid/0").Do("click abilityEquipButton").Do("tap GoBack");
            Assert.Contains("must have 8 abilities", Collector.Popup(play));
            // Cleave at grid 9 fills the eighth slot. The cost goes from 104 to 114, and the
            // server's loadout lists ab-cleave.
            play.Do("click grid/9").Do("click abilityEquipButton");
            Assert.Equal("Cost: 114/120", play.Text("totalCostText"));
            Assert.Contains("ab-cleave", Ids(Collector.User(play, token)["characters"][0]["abilities"]));

            // A ninth ability is refused while eight are equipped.
            play.Do("click grid/8").Do("click abilityEquipButton");
            Assert.Contains("already has 8 abilities", Collector.Popup(play));
            // Freeing a slot with grid 1 and then adding grid 8 passes 120 and is refused. Grid 10
            // then fits at 116.
            play.Do("click grid/1").Do("click abilityEquipButton").Do("click grid/8").Do("click abilityEquipButton");
            Assert.Contains("total cost over the limit", Collector.Popup(play));
            play.Do("click grid/10").Do("click abilityEquipButton");
            Assert.Equal("Cost: 116/120", play.Text("totalCostText"));
            play.Do("tap GoBack").Do("wait 0.1");
            Assert.Equal("MainMenu", play.Scene);
        }

        [Fact]
        public void AbilitiesCheckClassAndLevelAndSellAFreeCopy()
        {
            using var play = new Play();
            string token = Collector.Start(play, "checker", "ab-gust", "ab-rend", "ab-thorn-lash");
            play.Do("tap GoToAbilities").Do("click grid/0");
            // The sell button on this card cannot be clicked, and play.Do throws when asked to.
            Assert.Throws<InvalidOperationException>(() => play.Do("click abilitySellButton"));
            play.Do("click grid/0").Do("click abilityEquipButton");
            // With the class filter off, grid 12 is refused by class and grid 11 by level.
            play.Do("click CheckboxActive").Do("click grid/12").Do("click abilityEquipButton");
            Assert.Contains("not for your hero's class", Collector.Popup(play));
            play.Do("click grid/11").Do("click abilityEquipButton");
            Assert.Contains("level is too low", Collector.Popup(play));
            // Grid 10 is a copy that is not equipped. Selling it pays 30.
            play.Do("click grid/10").Do("click abilitySellButton").Do("click Confirm_Box/Container/Button_Confirm");
            Assert.Contains("You received 30 gold", Collector.Popup(play));
            // 500 less the three abilities Collector.Start bought, plus the 30 from the sale.
            Assert.Equal(500 - 60 - 80 - 90 + 30, (int)Collector.User(play, token)["gold"]);
        }

        [Fact]
        public void AHeroTileSwitchesTheHeroAndCountsOnlyTheOthersCopies()
        {
            using var play = new Play();
            string token = TwoHeroes(play, "switcher");
            play.SignIn(token);
            // Grid 1 of the hero tiles picks the second hero, whose name and class head the
            // loadout.
            play.Open("TapToStart").Do("tap GotoLogin").Do("tap GoToAbilities").Do("click Grid/1");
            Assert.Equal("SECOND / IZARIAN", play.Text("Equipped_Abilities/Border/Hero Name"));
            // Cleave is the second hero's only copy: taken off, it can go back on.
            play.Do("click grid/9").Do("click abilityEquipButton").Do("click grid/8").Do("click abilityEquipButton");
            // Putting Cleave back must not count the first hero's copy against it, and the cost
            // returns to 104.
            play.Do("click grid/9").Do("click abilityEquipButton");
            Assert.False(play.Said("already equipped on your other heroes"));
            Assert.Equal("Cost: 104/120", play.Text("totalCostText"));
            // Grid 2 of the hero tiles goes to SelectClass.
            play.Do("click Grid/2").Do("wait 0.1");
            Assert.Equal("SelectClass", play.Scene);
        }

        [Fact]
        public void AFullLoadoutIsSavedToTheHeroShownNotTheDefault()
        {
            using var play = new Play();
            string token = PickTheOtherHero(play, "keeper");
            JToken second = Collector.User(play, token)["characters"][1];
            // Two taps on grid 0 take an ability off and put it back, so a full loadout is saved
            // while First is shown.
            play.Do("tap GoToAbilities").Do("click grid/0").Do("click abilityEquipButton").Do("click grid/0").Do("click abilityEquipButton");
            JToken heroes = Collector.User(play, token)["characters"];
            Assert.Contains("ab-slash", Ids(heroes[0]["abilities"]));
            // The first character gets the save, and Second, the stored default, keeps its
            // abilities and its sword.
            Assert.Equal(Ids(second["abilities"]), Ids(heroes[1]["abilities"]));
            Assert.Equal(new[] { "it-iron-sword" }, Ids(heroes[1]["items"]));
        }

        [Fact]
        public void OpeningAnArkTurnsItsSixCards()
        {
            using var play = new Play();
            Collector.Start(play, "opener", "ark-dalnolin");
            play.Do("tap GoToArks").Do("click grid/0");
            Assert.Equal("Contains <b>6 abilities</b>.\r\nAt least <b>1 is rare or better</b>.", play.Text("Description"));
            // Opening turns six cards into arksGrid. One is turned by hand and OpenAll turns the
            // rest, after which OpenAll is disabled.
            play.Do("click grid/0/Open").Wait(2);
            Assert.Equal(6, Commands.Resolve("arksGrid").transform.childCount);
            play.Do("click arksGrid/0/Blur").Wait(1).Do("tap OpenAll").Wait(1);
            Assert.All(Commands.Resolve("arksGrid").transform.Cast<Transform>(), c => Assert.False(c.Find("Blur").gameObject.activeSelf));
            Assert.False(Commands.Resolve("OpenAllButton").GetComponent<Button>().interactable);
            play.Do("tap OpenShop").Do("wait 0.1");
            // OpenShop opens the Shop with ARKS as the last type chosen.
            Assert.Equal("ARKS", Shop.lastType);
            Assert.Equal("Shop", play.Scene);
        }

        [Fact]
        public void AnArkWithItemsEndsOpenAllOnItsFourCardsAndTheNextArkOpensAgain()
        {
            using var play = new Play();
            string token = Collector.Start(play, "explorer", "ark-explorer", "ark-great");
            play.Do("tap GoToArks").Do("click grid/0/Open").Wait(2);
            // The user's item list has two more entries than the one the test subtracts, the two
            // items this ark added.
            Assert.Equal(2, Collector.User(play, token)["items"].Count() - 1);
            play.Do("click arksGrid/0/Blur").Do("click arksGrid/1/Blur").Do("tap OpenAll").Wait(1);
            // The item ark gives four cards. OpenAll still ends disabled after two of them were
            // turned by hand.
            Assert.Equal(4, Commands.Resolve("arksGrid").transform.childCount);
            Assert.False(Commands.Resolve("OpenAllButton").GetComponent<Button>().interactable);

            play.Do("click grid/0/Open").Wait(2);
            // Opening the next ark enables OpenAll again and fills the grid with six cards.
            Assert.True(Commands.Resolve("OpenAllButton").GetComponent<Button>().interactable);
            play.Do("tap OpenAll").Wait(1);
            Assert.Equal(6, Commands.Resolve("arksGrid").transform.childCount);
            Assert.False(Commands.Resolve("OpenAllButton").GetComponent<Button>().interactable);
        }

        [Fact]
        public void AnArkOpenedWhenTheUserCannotBeFetchedKeepsTheStoredUser()
        {
            using var play = new Play();
            Collector.Start(play, "keeper", "ark-dalnolin");
            play.Do("tap GoToArks");
            // The open request goes out first; the user fetch after it gets a 404.
            Assert.Null(Commands.Run("click grid/0/Open", false));
            Environment.SetEnvironmentVariable("DALNOLIN_API_URL", play.Url + "/gone");
            play.Wait(2);
            Environment.SetEnvironmentVariable("DALNOLIN_API_URL", play.Url);
            Assert.Equal(6, Commands.Resolve("arksGrid").transform.childCount);
            // The grid still shows six cards, and the stored user keeps its one stored ark because
            // the failed fetch replaced nothing.
            Assert.Single(new Dalnolin.Utils.UserStorage().RetrieveUserInfo().arks);
        }
    }
}
