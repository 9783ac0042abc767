/*
 * Checks the main menu scene end to end: what it shows for a user, how its tiles, panels, options
 * and buttons react, how it deals with failing refreshes and running games, and how the menu music
 * behaves across scenes. Heroes builds the server state through the API: an account, one or two
 * heroes, equipped items, and market sales that leave notifications. Menu signs in and passes the
 * start screen into MainMenu. Several tests first set static state, such as Matching.type or
 * Shop.lastType, to a different value, so the assertion shows that the tap itself set it.
 */
using System.Linq;
using EngineHost;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Dalnolin.Tests
{
    public class MainMenuTests
    {
        /// <summary>A user with two heroes (a Druid selected, a Ranger) and one notification per
        /// sale on the market to another user; gives the token and the second hero's id.</summary>
        static (string token, string second) Heroes(Play play, string name, int sales = 1, bool two = true)
        {
            // The second account, named "b" plus the user's name, exists only to buy the user's
            // market listings, which leaves a sale notification for the user.
            string token = play.Account(name), buyer = play.Account("b" + name);
            string first = (string)play.Api("POST", "/characters", new { name = "Rowan", classId = "cls-druid", skin = "0" }, token).body["id"];
            // The first hero gives back abilities, so the second can get its eight.
            play.Api("PUT", "/characters/" + first, new { abilities = new[] { "ab-slash", "ab-splash" } }, token);
            // The second hero is created only when two is true. With one hero the grid has no
            // MyHero tile.
            string second = two ? (string)play.Api("POST", "/characters", new { name = "Kestrel", classId = "cls-ranger", skin = "0" }, token).body["id"] : null;
            play.Api("POST", "/shop/items/it-iron-sword/buy", null, token);
            // The hero is equipped with a wooden and an iron sword; the menu tests expect +5 on
            // health and energy from this setup.
            play.Api("PUT", "/characters/" + first, new { items = new[] { "it-wooden-sword", "it-iron-sword" } }, token);
            for (int i = 0; i < sales; i++)
            {
                // The first sale is a life stone and every later one a strength stone, so the
                // notification cycle test can tell two titles apart.
                string item = i == 0 ? "it-life-stone" : "it-strength-stone";
                play.Api("POST", "/shop/items/" + item + "/buy", null, token);
                // Each stone is listed and bought one at a time. The listing price is passed as a
                // string.
                string order = (string)play.Api("POST", "/market", new { objectId = item, type = "items", sellPrice = "250000000" }, token).body["id"];
                play.Api("POST", "/market/" + order + "/buy", null, buyer);
            }
            return (token, second);
        }

        /// <summary>Signs in, lets the start screen download the user and opens the main menu.</summary>
        static Play Menu(Play play, string token)
        {
            // SignIn alone leaves the start scene to do the download; the assertion below fails
            // early if GotoLogin doesn't reach MainMenu.
            play.SignIn(token);
            play.Open("TapToStart").Do("tap GotoLogin");
            Assert.Equal("MainMenu", play.Scene);
            return play;
        }

        static GameObject At(string path) => DalnolinPlayer.Commands.Resolve(path);

        [Fact]
        public void TheMenuShowsTheUsersStatsHeroAndTiles()
        {
            using var play = new Play();
            Menu(play, Heroes(play, "alice").token);
            // The rank shown next to the username is the user's current rank.
            Assert.Equal("alice (Aspirant)", play.Text("Username"));
            Assert.Equal("250", play.Text("GoldAmount"));
            Assert.Equal("7.50000000", play.Text("DalnolinAmount"));
            Assert.Equal("0", play.Text("ArksNumber"));
            Assert.Equal("Amateur", play.Text("PreviousRank/Text"));
            Assert.Equal("Aspirant", play.Text("CurrentRank"));
            Assert.Equal("Adventurer", play.Text("NextRank/Text"));
            // Half filled here means the user's elo sits midway between the Aspirant and
            // Adventurer thresholds.
            Assert.Equal(0.5f, At("FillCurrentRank").GetComponent<Image>().fillAmount);
            Assert.Equal("v1.0.0-b.20", play.Text("version"));
            Assert.Equal("Rowan (Druid)", play.Text("HeroName"));
            Assert.Equal("1", play.Text("FillTextLevel"));
            // The totals are base plus bonus, 120 + 5 = 125 and 110 + 5 = 115, written with "="
            // and two spaces.
            Assert.Equal(new[] { "120", "+5", "=  125", "110", "+5", "=  115" },
                new[] { "HealthBase", "HealthPlus", "HealthTotal", "EnergyBase", "EnergyPlus", "EnergyTotal" }.Select(play.Text));
            // The selected hero comes first, then each other hero, then one tile to add a hero.
            Assert.Equal(new[] { "SelectedHero(Clone)", "MyHero(Clone)", "AddHero(Clone)" },
                At("Grid").transform.Cast<Transform>().Select(t => t.name));
            // The single sale notification shows the stone's name and the price in fragments.
            Assert.Equal("Your Life stone was sold for 2.5 fragments.", play.Text("LastNotification"));
        }

        [Fact]
        public void ClickingAnotherHeroSelectsItAtOnceAndOnTheServer()
        {
            using var play = new Play();
            var (token, second) = Heroes(play, "brian");
            Menu(play, token).Do("click Grid/MyHero(Clone)");
            Assert.Equal("Kestrel (Ranger)", play.Text("HeroName"));
            // The Ranger's health total of 100 shows the stats were redrawn for the newly selected
            // hero.
            Assert.Equal("=  100", play.Text("HealthTotal"));
            // The selection is checked on both sides: the server's characterId and the locally
            // stored user.
            Assert.Equal(second, (string)play.Api("GET", "/users", null, token).body["characterId"]);
            Assert.Equal(second, new Dalnolin.Utils.UserStorage().RetrieveUserInfo().characterId);
        }

        [Fact]
        public void FailingRefreshesKeepTheStoredUserShopAndNotifications()
        {
            using var play = new Play();
            play.SignIn(Heroes(play, "nora").token);
            play.Open("TapToStart");
            // For this one tap the API address points at a path with nothing behind it, so every
            // refresh done while entering the menu fails. The address is restored at once.
            System.Environment.SetEnvironmentVariable("DALNOLIN_API_URL", play.Url + "/gone");
            play.Do("tap GotoLogin");
            System.Environment.SetEnvironmentVariable("DALNOLIN_API_URL", play.Url);
            var storage = new Dalnolin.Utils.UserStorage();
            // The shop data stored before the failure is still there.
            Assert.NotEmpty(storage.RetrieveShopItems());
            Assert.NotEmpty(storage.RetrieveShopAbilities());
            // The menu refreshes the notifications from the path it read at its start.
            play.Do("tap ToogleNotifications").Do("click NotificationsGrid/NotificationPrefab(Clone)");
            Assert.True(At("Notifications").activeSelf);
            // After the click the list still has one notification, redrawn from the stored data.
            Assert.Equal(1, At("NotificationsGrid").transform.childCount);
            play.Open("MainMenu");
            // Reopening the menu still shows the stored user.
            Assert.Equal("nora (Aspirant)", play.Text("Username"));
        }

        [Fact]
        public void OneHeroGetsOneAddTileThatOpensSelectClass()
        {
            using var play = new Play();
            Menu(play, Heroes(play, "chloe", 0, false).token);
            // One hero gives two tiles, the selected hero and the add tile, with no MyHero tile.
            Assert.Equal(2, At("Grid").transform.childCount);
            play.Do("click Grid/AddHero(Clone)");
            Assert.Equal("SelectClass", play.Scene);
        }

        [Fact]
        public void ReadingANotificationMarksItReadAndRedrawsTheList()
        {
            using var play = new Play();
            string token = Heroes(play, "dylan").token;
            Menu(play, token).Do("tap ToogleNotifications");
            Assert.True(At("Notifications").activeSelf);
            // The notifications panel and the user stats panel are exclusive; opening one hides
            // the other.
            Assert.False(At("UserStats").activeSelf);
            Assert.Equal("Your Life stone was sold for 2.5 fragments.", play.Text("NotificationsGrid/NotificationPrefab(Clone)/Title"));
            // An unread notification shows its Read image.
            Assert.True(At("NotificationsGrid/NotificationPrefab(Clone)/Read").GetComponent<Image>().enabled);
            play.Do("click NotificationsGrid/NotificationPrefab(Clone)");
            // The click marks the notification read on the server, and the redrawn row then hides
            // the image.
            Assert.True((bool)play.Api("GET", "/notifications", null, token).body[0]["read"]);
            Assert.True(At("Notifications").activeSelf);
            Assert.Equal(1, At("NotificationsGrid").transform.childCount);
            Assert.False(At("NotificationsGrid/NotificationPrefab(Clone)/Read").GetComponent<Image>().enabled);
            // Each toggle shows its panel and hides the one shown before.
            play.Do("tap ToogleUserStats");
            Assert.True(At("UserStats").activeSelf);
            Assert.False(At("Notifications").activeSelf);
            play.Do("tap ToogleHeroStats");
            Assert.True(At("HeroStats").activeSelf);
            Assert.False(At("UserStats").activeSelf);
        }

        [Fact]
        public void TheBottomLineCyclesThroughTheTitlesEveryTenSeconds()
        {
            using var play = new Play();
            Menu(play, Heroes(play, "elena", 2).token);
            // Two sales give two titles. The newest, the strength stone, is shown first.
            Assert.Contains("Strength stone", play.Text("LastNotification"));
            // Waiting 10.1 seconds passes one ten-second step, with a margin, before the text is
            // read.
            play.Wait(10.1f);
            Assert.Contains("Life stone", play.Text("LastNotification"));
            play.Wait(10.1f);
            // After the oldest title the cycle wraps back to the newest.
            Assert.Contains("Strength stone", play.Text("LastNotification"));
        }

        [Fact]
        public void EscapeMovesTheOptionsAndTheTogglesFlipTheSettings()
        {
            using var play = new Play();
            Menu(play, Heroes(play, "felix", 0).token);
            // Options is shown at x = 0 and hidden at x = 2000.
            float X() => ((RectTransform)At("Options").transform).anchoredPosition.x;
            play.Do("key Escape");
            Assert.Equal(0, X());
            play.Do("key Escape");
            Assert.Equal(2000, X());
            play.Do("tap OpenOptions");
            Assert.Equal(0, X());
            // After closing with the button, Escape opens the options again, so the button and the
            // key share one state.
            play.Do("tap CloseOptions").Do("key Escape");
            Assert.Equal(0, X());

            play.Do("click musicOption");
            Assert.False(Dalnolin.Utils.SettingsStorage.IsMusicEnabled());
            // Switching music off also hides the inner check image of the music option.
            Assert.False(At("musicOption/musicOption 0/musicOption 0 0").activeSelf);
            play.Do("click voiceOption");
            Assert.False(Dalnolin.Utils.SettingsStorage.AreVoicesEnabled());
            Assert.False(At("voiceOption/voiceOption 0/voiceOption 0 0").activeSelf);
            // A second click turns voices back on and shows the check image again.
            play.Do("click voiceOption");
            Assert.True(Dalnolin.Utils.SettingsStorage.AreVoicesEnabled());
            Assert.True(At("voiceOption/voiceOption 0/voiceOption 0 0").activeSelf);
        }

        [Fact]
        public void ThePlayMenuRoutesEachModeWithItsMatchType()
        {
            using var play = new Play();
            Menu(play, Heroes(play, "gwen", 0).token).Do("tap TooglePlayMenu");
            Assert.True(At("PlayMenu").activeSelf);
            Assert.False(At("Menu").activeSelf);
            // While the play menu is open, its button reads CANCEL; closing it restores PLAY.
            Assert.Equal("CANCEL", play.Text("PlayText"));
            play.Do("tap PlaySinglePlayer");
            Assert.True(play.Said("Single player is not available in the alpha version."));
            play.Do("tap TooglePlayMenu");
            Assert.Equal("PLAY", play.Text("PlayText"));
            foreach (var (method, type) in new[] { ("PlayMultiplayer", Matching.Type.NORMAL), ("PlayTraining", Matching.Type.TRAINING), ("GoToTutorial", Matching.Type.TUTORIAL) })
            {
                // BET state with a game and a bet amount is set before each tap. The test then
                // proves each button sets its own type and clears betAmount.
                Matching.type = Matching.Type.BET;
                Matching.gameData = "{}";
                Matching.betAmount = 5;
                play.Open("MainMenu").Do("tap " + method);
                Assert.Equal("FindingMatch", play.Scene);
                Assert.Equal(type, Matching.type);
                Assert.Null(Matching.betAmount);
                // Surrenders the match this mode started before the next pass.
                play.Api("POST", "/games/surrender", null, new Dalnolin.Utils.UserStorage().RetrieveToken());
            }
            play.Open("MainMenu").Do("tap PlayWithBet");
            Assert.Equal("BetMatchs", play.Scene);
        }

        [Fact]
        public void ARunningGameIsOfferedAndItsPlayButtonResumesIt()
        {
            using var play = new Play();
            string token = Heroes(play, "henry", 0).token;
            // A training match is started over the API before the menu opens, so the menu finds it
            // running.
            string game = (string)play.Api("POST", "/matching/training", null, token).body["id"];
            Menu(play, token);
            Assert.True(At("Opacity").activeSelf);
            Assert.Equal("You have a match in progress. Do you want to go back to it?", play.Text("GoToGamePopUp/Container/Description"));
            play.Do("click GoToGameButton");
            Assert.Equal("FindingMatch", play.Scene);
            // Resuming opens FindingMatch with the running game's data, which holds its id.
            Assert.Contains(game, Matching.gameData);
        }

        [Fact]
        public void ARunningTutorialAgainstKarmaIsSurrenderedInstead()
        {
            using var play = new Play();
            string token = Heroes(play, "irene", 0).token;
            play.Api("POST", "/matching/tutorial", null, token);
            Menu(play, token);
            // A running tutorial against the bot is surrendered without offering the resume popup.
            Assert.False(At("Opacity").activeSelf);
            // Afterwards there is no current game (403), and the history records the match as
            // abandoned.
            Assert.Equal(403, play.Api("GET", "/games", null, token).status);
            Assert.True((bool)play.Api("GET", "/games/history", null, token).body[0]["wasAbandoned"]);
        }

        [Fact]
        public void TheOtherButtonsOpenTheirScenes()
        {
            using var play = new Play();
            Menu(play, Heroes(play, "jonas", 0).token);
            foreach (var (method, scene) in new[] { ("OpenShop", "Shop"), ("OpenMarket", "Market"), ("GoToItems", "Items"),
                ("GoToAbilities", "Abilities"), ("GoToArks", "Arks"), ("GoToRanking", "Ranking"), ("GoToClans", "Clans"),
                ("GoToCredits", "Credits"), ("GoToWallet", "Wallet"), ("GoToHeroes", "Profile"), ("GoToMatching", "PlayMenu"), ("GoToSelectClass", "SelectClass") })
            {
                // Set before each tap so the Shop case can check that OpenShop itself resets the
                // tab to ITEMS.
                Shop.lastType = "ABILITIES";
                play.Open("MainMenu").Do("tap " + method);
                Assert.Equal(scene, play.Scene);
                if (scene == "Shop") Assert.Equal("ITEMS", Shop.lastType);
                // These four scenes have a GoBack that returns to MainMenu.
                if (scene is "Credits" or "Wallet" or "Profile" or "PlayMenu") Assert.Equal("MainMenu", play.Do("tap GoBack").Scene);
            }
            play.Open("MainMenu").Do("tap CloseGame");
            // CloseGame only asks the engine to quit, which the host records here.
            Assert.True(Engine.QuitRequested);
        }

        [Fact]
        public void LogoutClearsTheSessionAndOpensLogin()
        {
            using var play = new Play();
            Menu(play, Heroes(play, "karen", 0).token).Do("tap Logout");
            Assert.Equal("Login", play.Scene);
            // Logout empties the stored token and sets its expiration to 0.
            Assert.Equal("", new Dalnolin.Utils.UserStorage().RetrieveToken());
            Assert.Equal(0, new Dalnolin.Utils.UserStorage().RetrieveTokenExpiration());
        }

        [Fact]
        public void TheMenuMusicStopsWhenSwitchedOffAndPlaysAgain()
        {
            using var play = new Play();
            Menu(play, Heroes(play, "laura", 0).token);
            AudioSource music = GameObject.FindGameObjectWithTag("Music").GetComponent<AudioSource>();
            Assert.True(music.isPlaying);
            // Half a second is waited after each click before reading isPlaying.
            play.Do("click musicOption").Wait(0.5f);
            Assert.False(music.isPlaying);
            play.Do("click musicOption").Wait(0.5f);
            Assert.True(music.isPlaying);
        }

        [Fact]
        public void OneMusicLivesAcrossScenesAndFadesOnceWhenTheGameOpens()
        {
            using var play = new Play();
            // Six seconds take the training match from FindingMatch into the Game scene.
            Menu(play, Heroes(play, "maria", 0).token).Do("tap PlayTraining").Wait(6);
            Assert.Equal("Game", play.Scene);
            AudioSource music = GameObject.FindGameObjectWithTag("Music").GetComponent<AudioSource>();
            play.Wait(4);
            Assert.False(music.isPlaying);
            // Four seconds later the music has stopped and its volume is back to 1, so a later
            // start plays at full volume.
            Assert.Equal(1, music.volume);
            play.Wait(1);
            // A further second shows the music does not start again in the Game scene.
            Assert.False(music.isPlaying);
            SceneManager.LoadScene("TapToStart");
            play.Wait(0.5f);
            // After a scene change there is still exactly one Music object, and the same
            // AudioSource plays again.
            Assert.Single(GameObject.FindGameObjectsWithTag("Music"));
            Assert.True(music.isPlaying);
        }
    }
}
