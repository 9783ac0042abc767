/*
 * Drives the hero flow from class selection to hero creation through a Play session. It checks
 * scene changes, on-screen texts, popups, and what the API and local storage hold afterwards. Each
 * test starts from AtSelectClass: a freshly signed-in account that opening TapToStart sends to
 * SelectClass. Some tests give heroes over the API first, so those heroes hold abilities. Whether
 * a class can be picked depends on the free, fitting abilities in the stored user and on what the
 * cheapest eight of them cost. Hero creation checks the name, then sends the first hero to a
 * tutorial match and later heroes to the main menu.
 */
using System.Linq;
using Dalnolin.Utils;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

namespace Dalnolin.Tests
{
    public class HeroTests
    {
        /// <summary>
        /// Takes the latest recorded change that sets a popup text, or null if none has been
        /// recorded.
        /// </summary>
        private static string Popup(Play play) => play.Changes.LastOrDefault(c => c.Contains("/Text_Popup:"));

        /// <summary>A signed-in new account at SelectClass, as after registering.</summary>
        private static Play AtSelectClass(out string token, string name = "picker")
        {
            // A new Play per test, released by the using in each test, so accounts and stored data
            // from one test don't reach the next.
            var play = new Play();
            token = play.Account(name);
            play.SignIn(token);
            play.Open("TapToStart");
            // The callers assert on the scene, so this relies on an account without heroes being
            // sent from TapToStart to SelectClass.
            return play;
        }

        private static void Give(Play play, string token, string heroName, string classId)
        {
            // Creating a hero through the API assigns it abilities on the server, which the
            // class-pick tests use to leave too few free ones.
            play.Api("POST", "/characters", new { name = heroName, classId, skin = "0" }, token);
        }

        [Fact]
        public void PickAClassShowsTheClassesPaddedToEightAndOpensCreateHero()
        {
            using var play = AtSelectClass(out _);
            Assert.Equal("SelectClass", play.Scene);
            // Reads the names of the cells under Grid in order. The four real classes are followed
            // by four "soon" panels to fill eight cells.
            var cells = DalnolinPlayer.Commands.Resolve("Grid").transform.Cast<Transform>().Select(t => t.name).ToList();
            Assert.Equal(new[] { "PanelClass(Clone)", "PanelClass(Clone)", "PanelClass(Clone)", "PanelClass(Clone)",
                "PanelSoon(Clone)", "PanelSoon(Clone)", "PanelSoon(Clone)", "PanelSoon(Clone)" }, cells);
            Assert.Equal("DRUID", play.Text("Grid/1/Text"));
            // An account with no hero has no menu to return to, so the back button stays hidden;
            // the holder test below checks the opposite.
            Assert.False(DalnolinPlayer.Commands.Resolve("BackToMenuButton").activeSelf);
            play.Do("click Grid/1").Do("wait 0.1");
            Assert.Equal("CreateHero", play.Scene);
            // Clicking a class cell records its id in the static ClassIDHolder, which CreateHero
            // reads.
            Assert.Equal("cls-druid", ClassIDHolder.id);
        }

        [Fact]
        public void ClassPickNeedsEightFittingLevelOneAbilitiesWhoseCheapestEightCostAtMost120()
        {
            using var play = AtSelectClass(out _);
            string stored = PlayerPrefs.GetString("UserInfo");
            // Rewrites the stored user's abilities with edit, saves them and reopens SelectClass,
            // so each pick starts from the same stored user plus one change. The change count
            // taken before the tap means only a popup raised by this pick is returned, not one
            // left from an earlier call.
            string Pick(string classId, System.Action<JArray> edit)
            {
                var user = JObject.Parse(stored);
                edit((JArray)user["abilities"]);
                new UserStorage().SaveUserInfo(user.ToString());
                play.Open("SelectClass");
                int seen = play.Changes.Count;
                play.Do("tap SelectClass " + classId).Do("wait 0.1");
                return play.Scene == "CreateHero" ? "CreateHero" : play.Changes.Skip(seen).LastOrDefault(c => c.Contains("/Text_Popup:"));
            }
            const string notEnough = "You don't have 8 free abilities", byCost = "cost more than 120";
            // Ten free abilities of level 0 or 1 for any class, the cheapest eight costing 104.
            Assert.Equal("CreateHero", Pick("cls-izarian", a => { }));
            // Raising three of the ten abilities to level 2 leaves seven that fit a new hero, one
            // short of eight.
            Assert.Contains(notEnough, Pick("cls-izarian", a => { foreach (var x in a.Take(3)) x["requiredLevel"] = 2; }));
            // Tying three abilities to the Druid class leaves seven for the Izarian.
            Assert.Contains(notEnough, Pick("cls-izarian", a => { foreach (var x in a.Take(3)) x["characterClassId"] = "cls-druid"; }));
            // The same edit lets the Druid pick pass, since it keeps all ten: the seven open to
            // any class and its own three.
            Assert.Equal("CreateHero", Pick("cls-druid", a => { foreach (var x in a.Take(3)) x["characterClassId"] = "cls-druid"; }));
            // Only the cheapest eight count, wherever the dear ones sit in the list.
            Assert.Equal("CreateHero", Pick("cls-ranger", a => { foreach (var x in a) x["cost"] = 15; a[0]["cost"] = 100; a[1]["cost"] = 100; }));
            // In the case above, every cost is 15 except two at 100, so the cheapest eight cost 8
            // × 15 = 120 and pass. Here every cost is 16, so the cheapest eight cost 128 and the
            // pick is refused.
            Assert.Contains(byCost, Pick("cls-ranger", a => { foreach (var x in a) x["cost"] = 16; }));
        }

        [Fact]
        public void ClassPickLeavesOutCopiesThatHeroesHoldAndAHeroOwnerCanGoBackToTheMenu()
        {
            using var play = AtSelectClass(out string token, "holder");
            // The first hero takes the abilities, so picking another class right away fails.
            Give(play, token, "First One", "cls-izarian");
            // Going through TapToStart and GotoLogin again reloads the user with a hero, so
            // SelectClass is now opened from the menu and shows the back button.
            play.Open("TapToStart").Do("tap GotoLogin").Do("wait 0.1").Do("tap GoToSelectClass").Do("wait 0.1");
            Assert.True(DalnolinPlayer.Commands.Resolve("BackToMenuButton").activeSelf);
            play.Do("click Grid/2");
            Assert.Contains("You don't have 8 free abilities", Popup(play));
            var (_, user) = play.Api("GET", "/users", null, token);
            string heroId = (string)user["characters"][0]["id"];
            // Cutting the hero's abilities down to one gives the rest back, so the second pick has
            // its eight free abilities.
            play.Api("PUT", "/characters/" + heroId, new { abilities = new[] { "ab-slash" } }, token);
            play.Open("TapToStart").Do("tap GotoLogin").Do("wait 0.1").Do("tap GoToSelectClass").Do("wait 0.1");
            play.Do("click Grid/2").Do("wait 0.1");
            Assert.Equal("CreateHero", play.Scene);
            play.Open("SelectClass").Do("tap GoBack").Do("wait 0.1");
            Assert.Equal("MainMenu", play.Scene);
        }

        [Fact]
        public void CreateTheFirstHeroChecksTheNameAndOpensTheTutorialMatch()
        {
            using var play = AtSelectClass(out string token);
            play.Do("click Grid/0").Do("wait 0.1");
            Assert.Equal("IZARIAN", play.Text("HeroClassName"));
            Assert.StartsWith("A HARDY FIGHTER", play.Text("HeroHistory"));
            // The Next button is hidden for the first hero, so only the default skin can be
            // chosen.
            Assert.True(play.Said("active Button_Next_Hero: hidden"));
            play.Do("type HeroName Abc").Do("tap CreateNewHero");
            // "Abc" has three letters, one below the minimum, so creation is refused with a popup.
            Assert.Contains("4 to 14 letters", Popup(play));
            // The caption still reads CREATE after the refusal.
            Assert.Equal("CREATE", play.Text("CreateHeroButton/Text"));
            // "Sir Dune" passes with eight characters, the space included.
            play.Do("type HeroName Sir Dune").Do("tap CreateNewHero");
            Assert.Equal("FindingMatch", play.Scene);
            // The first hero goes straight into a tutorial match, and the hero is stored locally
            // right away.
            Assert.Equal(Matching.Type.TUTORIAL, Matching.type);
            Assert.Equal("Sir Dune", new UserStorage().RetrieveUserInfo().characters.Single().name);
        }

        [Fact]
        public void ALaterHeroOpensTheMainMenuWithTheSkinChosen()
        {
            using var play = AtSelectClass(out string token, "second");
            Give(play, token, "First One", "cls-druid");
            var (_, user) = play.Api("GET", "/users", null, token);
            // An empty ability list gives back all of the first hero's abilities, so the second
            // class pick can succeed.
            play.Api("PUT", "/characters/" + (string)user["characters"][0]["id"], new { abilities = new string[0] }, token);
            play.Open("TapToStart").Do("tap GotoLogin").Do("wait 0.1").Do("tap GoToSelectClass").Do("wait 0.1");
            // One tap on NextHero moves the skin from 0 to 1, which the server stores with the new
            // hero.
            play.Do("click Grid/2").Do("wait 0.1").Do("tap NextHero").Do("type HeroName Second 2").Do("tap CreateNewHero").Do("wait 0.1");
            Assert.Equal("MainMenu", play.Scene);
            (_, user) = play.Api("GET", "/users", null, token);
            Assert.Equal(1, (int)user["characters"][1]["skin"]);
        }

        [Fact]
        public void CreateHeroRejectsNonLatinNamesAndReportsAServerRefusal()
        {
            using var play = AtSelectClass(out string token, "refused");
            play.Do("click Grid/3").Do("wait 0.1");
            // "Héroe" has five letters and fits the length rule, yet the é makes it fail the same
            // check.
            play.Do("type HeroName Héroe").Do("tap CreateNewHero");
            Assert.Contains("4 to 14 letters", Popup(play));
            // Another client takes the abilities first: the server refuses the second hero.
            Give(play, token, "Elsewhere", "cls-berserker");
            // Pressed twice before the answer: the second press is ignored and the caption comes back.
            play.Do("type HeroName Latecomer");
            // The first tap is issued through Commands.Run with false, and the second through Do
            // before the answer is awaited.
            DalnolinPlayer.Commands.Run("tap CreateNewHero", false);
            play.Do("tap CreateNewHero");
            // The server refusal comes back as the generic error popup, and the caption returns to
            // CREATE so the user can try again.
            Assert.EndsWith("Something went wrong. Please try again later.", Popup(play));
            Assert.Equal("CREATE", play.Text("CreateHeroButton/Text"));
            play.Do("tap GoBack").Do("wait 0.1");
            // GoBack from CreateHero returns to the class grid.
            Assert.Equal("SelectClass", play.Scene);
        }
    }
}
