/*
 * Exercises the Clans screen against the API. Helpers make heroes, clans and memberships straight
 * through the API; Enter then signs in and opens Clans from TapToStart. Each test taps through the
 * UI and reads back texts, popups, grid rows and panel positions. Popup matches a popup line in
 * play.Changes against the translated text of a key from Mgl.I18n, not against fixed English.
 * PanelX reads a panel's anchored x; the tests expect 0 for the panel in view and 4000 for one
 * moved aside. Several tests then read /clans to confirm what the server stored.
 */
using System.Linq;
using DalnolinPlayer;
using UnityEngine;
using Xunit;

namespace Dalnolin.Tests
{
    /// <summary>
    /// Hero and Clan are internal so other test classes can stage accounts the same way.
    /// </summary>
    public class ClanTests
    {
        /// <summary>An account with a hero, as one that has been through class selection.</summary>
        internal static string Hero(Play play, string name)
        {
            string token = play.Account(name);
            // Creating the hero must answer 201, or later clan calls would run for an account
            // without a hero.
            var (status, _) = play.Api("POST", "/characters", new { name = "Hero " + name, classId = "cls-druid", skin = "0" }, token);
            Assert.Equal(201, status);
            return token;
        }

        /// <summary>
        /// Returns the new clan's id read from the response body. The tests pass it on to request
        /// and accept calls.
        /// </summary>
        internal static string Clan(Play play, string token, string name) =>
            (string)play.Api("POST", "/clans", new { name }, token).body["id"];

        private static void Enter(Play play, string token)
        {
            play.SignIn(token);
            // Clans is opened from the screen after TapToStart, so each Enter starts from a fresh
            // sign-in.
            play.Open("TapToStart").Open("Clans");
        }

        /// <summary>A clan, Wolves, whose creator has accepted a member; gives both tokens.</summary>
        private static (string creator, string member) Members(Play play, string creatorName, string memberName)
        {
            string creator = Hero(play, creatorName);
            string clan = Clan(play, creator, "Wolves");
            string member = Hero(play, memberName);
            // The member asks to join, and the creator accepts the member by user id, which comes
            // from the member's own /users call.
            play.Api("POST", "/clans/" + clan + "/request", new { }, member);
            play.Api("POST", "/clans/user/" + (string)play.Api("GET", "/users", null, member).body["id"] + "/accept", new { }, creator);
            return (creator, member);
        }

        /// <summary>
        /// The key is translated at check time, so the expected text follows the current language
        /// table.
        /// </summary>
        private static bool Popup(Play play, string key) => play.Said("Text_Popup: " + Mgl.I18n.Instance.__(key));

        /// <summary>
        /// Throws if no object of that name is active in the scene, as GameObject.Find returns only
        /// active objects.
        /// </summary>
        private static float PanelX(string name) => GameObject.Find(name).GetComponent<RectTransform>().anchoredPosition.x;

        [Fact]
        public void ANewUserCreatesAClanAndSeesItAsTheirOwn()
        {
            using var play = new Play();
            Enter(play, Hero(play, "anna"));
            // The price is read in the format the screen shows, eight decimal places.
            Assert.Equal("1.00000000", play.Text("createPrice"));

            play.Do("tap CreateClan").Do("type NameInput_Text Wolves").Do("tap ButtonCreateClan");

            Assert.Equal("Wolves", play.Text("Title_Text"));
            // Grid row 0 is the creator's own row in the new clan.
            Assert.Equal("anna", play.Text("Grid/0/Username"));
            Assert.Equal("Name: Hero anna", play.Text("Name_Active"));
            Assert.Equal("Class: Druid", play.Text("Class_Active"));
            // The creator sees the requests button and no NewButton, and the clan panel slides in
            // to x = 0.
            Assert.False(GameObject.Find("NewButton").activeSelf);
            Assert.True(GameObject.Find("ShowRequestsButton").activeSelf);
            Assert.Equal(0, PanelX("Clan"));
        }

        [Fact]
        public void CreatingChecksTheNameAndAnswersEachRefusal()
        {
            using var play = new Play();
            string bea = Hero(play, "bea1");
            Clan(play, bea, "Wolves");
            string token = Hero(play, "cleo");
            Enter(play, token);
            play.Do("tap CreateClan");

            // Wol (three letters) and a 31-letter name are both refused with the generic Error
            // popup, counted as two such lines.
            play.Do("type NameInput_Text Wol").Do("tap ButtonCreateClan");
            play.Do("type NameInput_Text " + new string('w', 31)).Do("tap ButtonCreateClan");
            Assert.Equal(2, play.Changes.Count(c => c == "text PopupConfirm(Clone)/Panel_Content/Text_Popup: Error"));
            // Only bea's clan exists, so neither refused name reached the server.
            Assert.Single(play.Api("GET", "/clans").body);

            // Leading spaces make a ValidationError. A case change of an existing name counts as
            // taken, as wolves against Wolves shows.
            play.Do("type NameInput_Text    abc").Do("tap ButtonCreateClan");
            Assert.True(Popup(play, "ValidationError"));
            play.Do("type NameInput_Text wolves").Do("tap ButtonCreateClan");
            Assert.True(Popup(play, "ClanNameInUse"));
            // Four great-ark purchases spend the account's gold, so the next creation fails on
            // funds and not on the name.
            for (int i = 0; i < 4; i++) play.Api("POST", "/shop/arks/ark-great/buy", new { }, token);
            play.Do("type NameInput_Text Bears").Do("tap ButtonCreateClan");
            Assert.True(Popup(play, "UserDoesntHaveFunds"));

            // bea already founded Wolves, so a second clan is refused as AlreadyInClan.
            Enter(play, bea);
            play.Do("tap CreateClan").Do("type NameInput_Text Bears").Do("tap ButtonCreateClan");
            Assert.True(Popup(play, "AlreadyInClan"));
        }

        [Fact]
        public void AUserFindsAClanSeesItsDetailsAndAsksToJoin()
        {
            using var play = new Play();
            Clan(play, Hero(play, "dora"), "Wolves");
            string token = Hero(play, "emil");
            Enter(play, token);

            // Search is matched without case: bears finds nothing, and wolves opens Wolves.
            play.Do("type SearchInput_Text bears").Do("tap SearchClan");
            Assert.True(Popup(play, "NotFound"));
            play.Do("type SearchInput_Text wolves").Do("tap SearchClan");
            Assert.Equal("Wolves", play.Text("Title_Text"));
            Assert.Equal("Username: dora", play.Text("Username_Active"));
            Assert.Equal("Rank: Aspirant", play.Text("Rank_Active"));
            Assert.Equal("Level: 1", play.Text("Level_Active"));
            // The screen shows a request button to a user outside the clan.
            Assert.True(GameObject.Find("RequestButton").activeSelf);

            play.Do("tap ButtonJoinClan");
            Assert.True(Popup(play, "RequestJoinClanOK"));
            // A second request for the same clan is refused.
            play.Do("tap ButtonJoinClan");
            Assert.True(Popup(play, "AlreadyAppliedToClan"));

            // Once emil owns a clan of his own, asking to join another is refused as
            // AlreadyInClan.
            Clan(play, token, "Bears");
            play.Do("tap ButtonJoinClan");
            Assert.True(Popup(play, "AlreadyInClan"));
        }

        [Fact]
        public void TheCreatorAcceptsDeclinesAndRemoves()
        {
            using var play = new Play();
            string creator = Hero(play, "fred");
            string clan = Clan(play, creator, "Wolves");
            play.Api("POST", "/clans/" + clan + "/request", new { }, Hero(play, "gina"));
            play.Api("POST", "/clans/" + clan + "/request", new { }, Hero(play, "hugo"));
            Enter(play, creator);

            play.Do("click ShowRequestsButton");
            // Row 0 of the requests list is a header, so requests start at row 1 in the order they
            // were sent.
            Assert.Equal("Join requests", play.Text("Grid/0/Text"));
            Assert.Equal("gina", play.Text("Grid/1/Username"));
            play.Do("click Grid/1/Accept").Do("click Confirm_PopUp/Confirm_Popup/Button_Confirm");
            Assert.True(Popup(play, "RequestJoinClanAccepted"));
            // After the accept, gina stays in row 1, but the reply popup confirms the request was
            // taken.
            Assert.Equal("gina", play.Text("Grid/1/Username"));

            play.Do("click ShowRequestsButton");
            Assert.Equal("hugo", play.Text("Grid/1/Username"));
            play.Do("click Grid/1/Decline").Do("click Confirm_PopUp/Confirm_Popup/Button_Confirm");
            Assert.True(Popup(play, "RequestJoinClanDeclined"));

            // The creator's own row at 0 has no Decline button, so only gina, in row 1, can be
            // removed.
            Assert.Null(DalnolinPlayer.Commands.Resolve("Grid/0/Decline"));
            play.Do("click Grid/1/Decline").Do("click Confirm_PopUp/Confirm_Popup/Button_Confirm");
            Assert.True(Popup(play, "UserDeletedFromClan"));
            var stored = play.Api("GET", "/clans").body[0];
            Assert.Equal(new[] { "fred" }, stored["members"].Select(m => (string)m["username"]));
            Assert.Empty(stored["requests"]);
            // After the removal the grid keeps one child, matching the stored clan with only fred
            // and no requests.
            Assert.Single(GameObject.Find("Grid").transform.Cast<Transform>());
        }

        [Fact]
        public void AMemberLeavesAfterConfirmingButTheCreatorCannot()
        {
            using var play = new Play();
            var (creator, member) = Members(play, "ivan", "jana");
            Enter(play, member);
            // A plain member is not shown the requests button.
            Assert.False(GameObject.Find("ShowRequestsButton").activeSelf);

            play.Do("tap ButtonLiveClan");
            Assert.Equal("Do you want to leave the clan?", play.Text("Confirm_PopUp/Confirm_Popup/Message"));
            play.Do("click Confirm_PopUp/Confirm_Popup/Button_Confirm");
            Assert.True(Popup(play, "LeaveClanOK"));
            // After leaving, the popup is closed and the search panel is back at x = 0.
            Assert.False(Commands.Resolve("Confirm_PopUp").activeSelf);
            Assert.Equal(0, PanelX("Search"));
            // Leaving again, once out, gets YouNotInClan.
            play.Do("tap ButtonLiveClan").Do("click Confirm_PopUp/Confirm_Popup/Button_Confirm");
            Assert.True(Popup(play, "YouNotInClan"));

            Enter(play, creator);
            play.Do("tap ButtonLiveClan").Do("click Confirm_PopUp/Confirm_Popup/Button_Confirm");
            // The creator is refused, even though the confirm popup is the same one.
            Assert.True(Popup(play, "CreatorCannotLeaveClan"));
        }

        [Fact]
        public void AFailedRefreshAfterLeavingKeepsTheStoredClans()
        {
            using var play = new Play();
            var (_, member) = Members(play, "otto", "pilar");
            Enter(play, member);

            // The leave request is out before the list is fetched again, from a path the server doesn't serve.
            play.Do("tap ButtonLiveClan");
            // The click runs here with false as the second argument, and the URL is switched
            // before Host.Settle lets the requests finish.
            Commands.Run("click Confirm_PopUp/Confirm_Popup/Button_Confirm", false);
            System.Environment.SetEnvironmentVariable("DALNOLIN_API_URL", play.Url + "/gone");
            Host.Settle(false);
            // Restored at once, because later Api calls read the same variable.
            System.Environment.SetEnvironmentVariable("DALNOLIN_API_URL", play.Url);
            Assert.True(Popup(play, "LeaveClanOK"));
            // The failed refetch must not log an exception or replace the stored list, which still
            // holds Wolves.
            Assert.False(play.Said("log exception"));
            Assert.Equal("Wolves", new Dalnolin.Utils.UserStorage().RetrieveClans().Single().name);
        }

        [Fact]
        public void BackStepsAsSetBackSetsThem()
        {
            using var play = new Play();
            string creator = Hero(play, "kurt");
            Clan(play, creator, "Wolves");
            Enter(play, Hero(play, "lena"));

            play.Do("tap CreateClan");
            Assert.Equal(0, PanelX("Create"));
            play.Do("click GoBackButton");
            // Back from Create brings Search to 0 and moves Create to 4000.
            Assert.Equal((0f, 4000f), (PanelX("Search"), PanelX("Create")));
            play.Do("type SearchInput_Text Wolves").Do("tap SearchClan").Do("click GoBackButton");
            // The same back step from a clan found by search.
            Assert.Equal((0f, 4000f), (PanelX("Search"), PanelX("Clan")));
            // A back press from Search leaves the screen for MainMenu.
            play.Do("click GoBackButton").Wait(0.1f);
            Assert.Equal("MainMenu", play.Scene);

            Enter(play, creator);
            // The requests button pressed twice toggles the list back, so one GoBack still reaches
            // MainMenu.
            play.Do("click ShowRequestsButton").Do("click ShowRequestsButton").Do("click GoBackButton").Wait(0.1f);
            Assert.Equal("MainMenu", play.Scene);
        }
    }
}
