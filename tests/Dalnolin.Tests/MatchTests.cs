using System;
using System.Linq;
using System.Threading;
using Dalnolin.Utils;
using Xunit;

namespace Dalnolin.Tests
{
    /// <summary>Steps for the match tests: heroes, a second user's moves, waiting on the server's bots.</summary>
    static class Fight
    {
        /// <summary>Registers a user with a Druid hero holding the given abilities (its loadout when none).</summary>
        public static string User(Play play, string name, params string[] abilities)
        {
            string token = play.Account(name);
            var (_, hero) = play.Api("POST", "/characters", new { name = name + " Hero", classId = "cls-druid" }, token);
            // The hero's ability list is replaced only when abilities are given; otherwise it
            // keeps its default.
            if (abilities.Length > 0) play.Api("PUT", "/characters/" + hero["id"], new { abilities }, token);
            return token;
        }

        /// <summary>Signs the game in as this user and opens the main menu, as a returning player.</summary>
        public static void Enter(Play play, string token)
        {
            play.SignIn(token);
            // With a stored session, TapToStart followed by GotoLogin reaches the main menu
            // without a login form; the short wait lets the scene change finish.
            play.Open("TapToStart").Do("tap GotoLogin").Wait(0.1f);
            Assert.Equal("MainMenu", play.Scene);
        }

        /// <summary>Runs the game until done holds; the server's bots move on real time.</summary>
        public static void Until(Play play, Func<bool> done, int seconds = 40)
        {
            var end = DateTime.UtcNow.AddSeconds(seconds);
            // Each pass steps half a second of game time and sleeps briefly in real time, so the
            // server's clock-driven bots can advance. The loop ends when done holds or the
            // deadline passes, and the final assert fails the test on a timeout.
            while (!done() && DateTime.UtcNow < end) { play.Wait(0.5f); Thread.Sleep(20); }
            Assert.True(done());
        }

        /// <summary>
        /// Makes a move as another user through the server, always with active set to false, and
        /// requires a 200 answer.
        /// </summary>
        public static void Move(Play play, string token, string ability, int energy) =>
            Assert.Equal(200, play.Api("POST", "/games", new { abilityId = ability, energy, active = false }, token).status);

        /// <summary>The client's own side in the game it holds.</summary>
        public static Dalnolin.Data.Player Me => GameHolder.game.playerOne.userId == new UserStorage().RetrieveUserInfo().id
            ? GameHolder.game.playerOne : GameHolder.game.playerTwo;

        /// <summary>Clicks the client's first unused card.</summary>
        public static void PickCard(Play play)
        {
            var me = Me;
            // FindIndex gives the first ability whose id is not in usedAbilities; cards are named
            // from 1, hence i + 1.
            int i = Array.FindIndex(me.abilities, a => !me.usedAbilities.Contains(a.id));
            play.Do("click Card" + (i + 1));
        }

        /// <summary>Closes the tutorial's popups and arrows until none is left.</summary>
        public static void Dismiss(Play play)
        {
            // When both are present, arrows are clicked before popups; the loop repeats until
            // neither a popup text nor an arrow resolves.
            while (play.Text("PopupConfirm(Clone)/Panel_Content/Text_Popup") != null || Exists("Arrow(Clone)"))
                play.Do(Exists("Arrow(Clone)") ? "click Arrow(Clone)" : "click PopupConfirm(Clone)");
        }

        /// <summary>
        /// True for any object the path resolves to, active or not, unlike Shown, which requires it
        /// to be active in the hierarchy.
        /// </summary>
        static bool Exists(string path) => DalnolinPlayer.Commands.Resolve(path) != null;

        public static bool Shown(string path) => DalnolinPlayer.Commands.Resolve(path)?.activeInHierarchy == true;
    }

    public class MatchTests
    {
        [Fact]
        public void TwoUsersInTheQueueMeetAndTheVersusPanelOpensTheGame()
        {
            using var play = new Play();
            string ann = Fight.User(play, "annie"), ben = Fight.User(play, "benny");
            Fight.Enter(play, ann);
            play.Do("tap PlayMultiplayer");
            Assert.Equal("SEARCHING FOR A MATCH", play.Text("searchingmatch"));
            // Annie is already waiting, so benny's join meets her; the test expects 201 in that
            // case.
            Assert.Equal(201, play.Api("POST", "/matching", new { }, ben).status);
            // The two waits let the match-found text and then the versus panel play before the
            // Game scene loads.
            play.Wait(3);
            Assert.True(play.Said("text mainText: MATCH FOUND"));
            play.Wait(4);
            Assert.True(play.Said("text UsernameOne: ANNIE") && play.Said("text UsernameTwo: BENNY"));
            Assert.True(play.Said("sound goSound: playing"));
            Assert.Equal("Game", play.Scene);
            Assert.Equal("benny", play.Text("EnemyUsername"));
        }

        [Fact]
        public void CancellingLeavesTheQueue()
        {
            using var play = new Play();
            string ann = Fight.User(play, "annie"), ben = Fight.User(play, "benny");
            Fight.Enter(play, ann);
            play.Do("tap PlayMultiplayer").Do("tap GoBack").Wait(0.1f);
            Assert.Equal("MainMenu", play.Scene);
            // After annie has left, benny's join is answered with 202, unlike the 201 of a join
            // that found an opponent.
            Assert.Equal(202, play.Api("POST", "/matching", new { }, ben).status);
        }

        [Fact]
        public void AnOpenBetIsListedAndAcceptingItOpensTheGame()
        {
            using var play = new Play();
            string ann = Fight.User(play, "annie"), ben = Fight.User(play, "benny");
            // Benny lists a bet of 1.5 fragments (150000000) before annie opens the bet list.
            Assert.Equal(201, play.Api("POST", "/matching/bet", new { amount = 150000000 }, ben).status);
            Fight.Enter(play, ann);
            play.Do("tap PlayWithBet");
            Assert.Equal("benny", play.Text("Grid/PanelMatch(Clone)/0"));
            // Cell 7 of the match row shows the amount in fragments.
            Assert.Equal("1.5", play.Text("Grid/PanelMatch(Clone)/7"));
            play.Do("click Grid/PanelMatch(Clone)");
            Assert.StartsWith("Accept the bet of benny for 1.5", play.Text("AcceptMatch/Accept_Match_Container/Description"));
            play.Do("click AcceptMatchButton").Wait(5);
            Assert.Equal("Game", play.Scene);
            // Annie's 5 fragments less the 1.5 staked on accepting leave 3.5.
            Assert.Equal(350000000L, (long)play.Api("GET", "/users/balance", null, ann).body["fragments"]);
        }

        [Fact]
        public void ARefusedAcceptSaysNotEnoughFragments()
        {
            using var play = new Play();
            string ann = Fight.User(play, "annie"), ben = Fight.User(play, "benny");
            Assert.Equal(201, play.Api("POST", "/matching/bet", new { amount = 300000000 }, ben).status);
            Fight.Enter(play, ann);
            play.Do("tap PlayWithBet");
            // Annie joins the training queue on the server after the list has loaded, and the test
            // expects her acceptance of a 3-fragment bet to be refused for lack of fragments. The
            // message is read from the popup or from popupmessage, whichever one shows it.
            play.Api("POST", "/matching/training", new { }, ann);
            play.Do("click Grid/PanelMatch(Clone)").Do("click AcceptMatchButton");
            Assert.Equal("You don't have enough fragments.", play.Text("PopupConfirm(Clone)/Panel_Content/Text_Popup") ?? play.Text("popupmessage"));
        }

        [Fact]
        public void PlacingABetKeepsTheStakeWithinTheFragmentsAndWaitsForAnOpponent()
        {
            using var play = new Play();
            string ann = Fight.User(play, "annie"), ben = Fight.User(play, "benny");
            Fight.Enter(play, ann);
            play.Do("tap PlayWithBet").Do("tap OpenPlaceBetPopUp");
            const string amount = "PlaceBet/Placing_Bet_Container/Fragment_Amount";
            // One tenth down from the popup's start value lands on 0, and placing a bet at 0 is
            // refused.
            play.Do("tap DecreaseDalnolinBetAmountInOneDecimal");
            Assert.Equal("0", play.Text(amount));
            play.Do("tap PlaceBetInListCall");
            Assert.True(play.Said("The bet must be more than 0 fragments."));
            play.Do("tap OpenPlaceBetPopUp");
            // Six steps of one stop at 4.0, not 6.0.
            for (int i = 0; i < 6; i++) play.Do("tap IncreaseDalnolinBetAmountInOne");
            Assert.Equal("4.0", play.Text(amount));
            play.Do("tap DecreaseDalnolinBetAmountInOne").Do("tap DecreaseDalnolinBetAmountInOne");
            // 4.0 less two steps of one is 2.0, and three tenths more make 2.3, stored as
            // 230000000.
            for (int i = 0; i < 3; i++) play.Do("tap IncreaseDalnolinBetAmountInOneDecimal");
            Assert.Equal("2.3", play.Text(amount));
            play.Do("click PlaceBetButton").Wait(0.1f);
            Assert.Equal("FindingMatch", play.Scene);
            var bet = play.Api("GET", "/matching/bet", null, ben).body.Single();
            Assert.Equal(230000000L, (long)bet["amount"]);
            // Benny accepts annie's bet on the server; the wait covers the match-found and versus
            // sequence before the Game scene loads.
            play.Api("POST", "/matching/bet/" + bet["id"], new { }, ben);
            play.Wait(8);
            Assert.Equal("Game", play.Scene);
        }

        [Fact]
        public void CancellingTheBetQueueWithdrawsTheBet()
        {
            using var play = new Play();
            string ann = Fight.User(play, "annie"), ben = Fight.User(play, "benny");
            Fight.Enter(play, ann);
            play.Do("tap PlayWithBet").Do("tap OpenPlaceBetPopUp").Do("tap IncreaseDalnolinBetAmountInOne").Do("click PlaceBetButton").Wait(0.1f);
            play.Do("tap GoBack").Wait(0.1f);
            Assert.Equal("MainMenu", play.Scene);
            // Going back withdraws the bet from the list and returns the stake, so annie's balance
            // is 5 fragments again.
            Assert.Empty(play.Api("GET", "/matching/bet", null, ben).body);
            Assert.Equal(500000000L, (long)play.Api("GET", "/users/balance", null, ann).body["fragments"]);
        }
    }
}
