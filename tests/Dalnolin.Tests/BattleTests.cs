/*
 * Drives whole matches through the Game scene and checks what the scene shows against the API.
 * Each test builds a Play, signs a user in with Fight.Enter and starts a training, multiplayer or
 * tutorial match. Turns are made by UI commands through play.Do, or by Fight.Move for both sides
 * in Round. Waits are conditions on play.Text, Fight.Shown and play.Said handed to Fight.Until,
 * and results are cross-checked with /games/history. play.Changes builds up over a test, so Round
 * and the tutorial clear it before checks that must only see their own lines.
 */
using System.Linq;
using Dalnolin.Utils;
using Xunit;

namespace Dalnolin.Tests
{
    /// <summary>
    /// Each fact owns one Play in a using declaration, which is disposed when the method returns.
    /// </summary>
    public class BattleTests
    {
        /// <summary>A training match played through the Game scene: each turn a card and some energy.</summary>
        [Fact]
        public void ATrainingMatchIsPlayedToItsResult()
        {
            using var play = new Play();
            Fight.Enter(play, Fight.User(play, "annie"));
            // The scene name is only read after the wait chained onto the tap.
            play.Do("tap PlayTraining").Wait(5);
            Assert.Equal("Game", play.Scene);
            Assert.Equal("BOT", play.Text("EnemyUsername").ToUpper());
            for (int round = 1; round <= 4; round++)
            {
                // && binds tighter than ||, so this waits for either a turn of ours with no Blur
                // over the board, or a result text once the match has ended early.
                Fight.Until(play, () => play.Text("Turn") == "YOUR TURN" && !Fight.Shown("Blur") || play.Text("Lose_Text") != null);
                Fight.PickCard(play);
                // A quarter of the slider each turn. After an early end the loop keeps going, but
                // its wait is met at once by Lose_Text.
                play.Do("slide EnergySlider 0.25").Do("click Button_DoTurn");
            }
            Fight.Until(play, () => play.Text("Lose_Text") != null);
            // Any of the three outcomes passes, because the bot's moves are not controlled here.
            Assert.Contains(play.Text("Lose_Text"), new[] { "VICTORY", "DEFEAT", "DRAW" });
            // The first entry of the user's history is what the result screen's gold and
            // experience texts must match. The token is read back from UserStorage, where the
            // sign-in left it.
            var history = play.Api("GET", "/games/history", null, new UserStorage().RetrieveToken()).body[0];
            Assert.Equal((string)history["gold"], play.Text("Gold_Text"));
            Assert.Equal((string)history["exp"], play.Text("Exp_Text"));
            // Continue leaves the result screen for the main menu.
            play.Do("click Button_Continue").Wait(0.1f);
            Assert.Equal("MainMenu", play.Scene);
        }

        /// <summary>ann (the game's side, playerOne) against ben (straight to the server), four chosen cards each.</summary>
        static (string ann, string ben) Clash(Play play)
        {
            // Each side gets four fixed abilities, so the scores traced in
            // TheAnimatedClashHasTheServersWinner follow from these cards.
            string ann = Fight.User(play, "annie", "ab-thunder", "ab-splash", "ab-spark", "ab-slash");
            string ben = Fight.User(play, "benny", "ab-mist", "ab-slash", "ab-parry", "ab-wave");
            Fight.Enter(play, ann);
            // ann queues from the menu and ben queues straight through /matching. The six-unit
            // wait lets both be paired before the scene is checked.
            play.Do("tap PlayMultiplayer");
            play.Api("POST", "/matching", new { }, ben);
            play.Wait(6);
            Assert.Equal("Game", play.Scene);
            return (ann, ben);
        }

        /// <summary>
        /// Plays one round with a fixed order and leaves play.Changes holding only that round's
        /// lines. first moves, and the round waits until the game records firstCard as the last
        /// ability, so the tie rule always sees first as the side that played first. Then second
        /// moves, and the round waits for a damage line plus three more units for the animation.
        /// </summary>
        static void Round(Play play, string first, string firstCard, int firstEnergy, string second, string secondCard, int secondEnergy)
        {
            play.Changes.Clear();
            Fight.Move(play, first, firstCard, firstEnergy);
            // Without this wait both moves could arrive in either order, and a tie could go to the
            // wrong side.
            Fight.Until(play, () => GameHolder.game.lastAbility == firstCard);
            Fight.Move(play, second, secondCard, secondEnergy);
            Fight.Until(play, () => play.Said("Damage: -"));
            play.Wait(3);
        }

        /// <summary>
        /// The animated clash follows the server's rule: score = energy x skill with each card's own
        /// effect once, a tie to the side that played first (also in the last round), cancelEffect.
        /// </summary>
        [Fact]
        public void TheAnimatedClashHasTheServersWinner()
        {
            using var play = new Play();
            var (ann, ben) = Clash(play);
            // Thunder 30 x 4 = 120 beats Mist 22 x (4 + 1) = 110.
            Round(play, ann, "ab-thunder", 30, ben, "ab-mist", 22);
            // 120 − 110 gives the 10-point margin. The asserted damage is 12, and ann takes none.
            Assert.True(play.Said("text enemyDamage: -12"));
            Assert.False(play.Said("text playerDamage: -"));
            Assert.Equal("108", play.Text("EnemyCurrentLife"));
            // Slash 20 x 2 ties Splash 20 x 2: ben played first and wins; Splash still heals.
            Round(play, ben, "ab-slash", 20, ann, "ab-splash", 20);
            // Both texts land on ann's side: the tie costs her 10, and Splash's own heal is still
            // applied.
            Assert.True(play.Said("text playerDamage: -10") && play.Said("text playerHealth: +3"));
            // Parry cancels Spark's enemySkill -1: 20 x 2 beats 10 x 3.
            Round(play, ann, "ab-spark", 10, ben, "ab-parry", 20);
            // Spark at 10 × (4 − 1) = 30 loses to Parry at 20 × 2 = 40. The Disabled overlay
            // switched on over ann's versus card is how the cancelled effect shows.
            Assert.True(play.Said("text playerDamage: -8") && play.Said("enabled Versus/PlayerOneCard_VS/Disabled: on"));
            // The last round, animated from the history: Wave 10 x 3 ties Slash 15 x 2, ben played first.
            Round(play, ben, "ab-wave", 10, ann, "ab-slash", 15);
            Assert.True(play.Said("text playerDamage: -10"));
            // Only ann is hurt in the final round, and the match ends as her defeat.
            Assert.False(play.Said("text enemyDamage: -"));
            Assert.Equal("DEFEAT", play.Text("Lose_Text"));
        }

        /// <summary>The stone's cost is kept back, the slider splits the rest; the server takes both.</summary>
        [Fact]
        public void TheStoneReservesItsCostAndTheSliderSplitsTheRest()
        {
            using var play = new Play();
            string ann = Fight.User(play, "annie");
            // The account's first character is the hero who receives the items.
            string hero = (string)play.Api("GET", "/users", null, ann).body["characters"][0]["id"];
            // Only items equipped through the API here: a weapon and the life stone whose cost the
            // test tracks.
            play.Api("PUT", "/characters/" + hero, new { items = new[] { "it-wooden-sword", "it-life-stone" } }, ann);
            Fight.Enter(play, ann);
            play.Do("tap PlayTraining").Wait(5);
            Fight.PickCard(play);
            // The stone is switched on before the slider moves, so the slider splits only what the
            // stone leaves over.
            play.Do("click Use Stone").Do("slide EnergySlider 0.125");
            // With the stone on, 0.125 of the slider reads as 12 spent out of 100.
            Assert.Equal("ENERGY: 12/100", play.Text("Energy_Text_Slider"));
            play.Do("click Button_DoTurn");
            // The versus view must show the same 12 that the slider offered, with the stone marked
            // active.
            Fight.Until(play, () => play.Said("text Versus/PlayerEnergy: 12"));
            Assert.True(Fight.Shown("Versus/PlayerActive"));
            // 100 − 12 = 88 is the power left after the turn.
            Fight.Until(play, () => play.Said("text PlayerCurrentPower: 88"));
        }

        /// <summary>
        /// Surrender goes through a confirm popup. The match then ends at once as a defeat worth 0
        /// gold.
        /// </summary>
        [Fact]
        public void SurrenderingEndsTheMatchWithADefeat()
        {
            using var play = new Play();
            Fight.Enter(play, Fight.User(play, "annie"));
            play.Do("tap PlayTraining").Wait(5);
            play.Do("tap OpenConfirmSurrenderPopUp");
            Assert.Equal("Are you sure you want to surrender?", play.Text("Confirm_PopUp/Confirm_Popup/Message"));
            play.Do("click Confirm_PopUp/Confirm_Popup/Button_Confirm").Wait(3);
            Assert.Equal("DEFEAT", play.Text("Lose_Text"));
            Assert.Equal("0", play.Text("Gold_Text"));
        }

        [Fact]
        public void ATurnWhoseTimeRunsOutEndsTheMatch()
        {
            // The extra arguments shorten each turn to two seconds, so the turn expires without a
            // move.
            using var play = new Play("--TurnSeconds", "2");
            string annie = Fight.User(play, "annie");
            Fight.Enter(play, annie);
            play.Do("tap PlayTraining").Wait(5);
            Fight.Until(play, () => play.Text("Lose_Text") != null);
            Assert.Equal("DEFEAT", play.Text("Lose_Text"));
            // The server records a match that ends on time as abandoned.
            Assert.True((bool)play.Api("GET", "/games/history", null, annie).body[0]["wasAbandoned"]);
        }

        /// <summary>
        /// A first hero's tutorial against Karma: the explanations, and the turn checks (at least 10
        /// energy; at most 70 on the first card; the stone switched on for the second).
        /// </summary>
        [Fact]
        public void TheTutorialExplainsAndChecksTheTurns()
        {
            using var play = new Play();
            // A fresh account with no hero yet, so the menu leads to class selection and then into
            // the tutorial match.
            play.SignIn(play.Account("newbie"));
            play.Open("TapToStart").Do("tap SelectClass cls-ranger").Wait(0.1f);
            play.Do("type HeroName Newbie One").Do("tap CreateNewHero").Wait(5);
            Assert.Equal("Game", play.Scene);
            Assert.Equal("KARMA", play.Text("EnemyUsername").ToUpper());
            // The tutorial opens without the countdown and starts on its welcome text.
            Assert.False(Fight.Shown("Countdown"));
            Assert.True(play.Said("Welcome to the tutorial!"));
            Fight.Dismiss(play);
            Fight.PickCard(play);
            Fight.Dismiss(play);
            Assert.True(play.Said("This is the ability's damage") && play.Said("Choose how much energy to spend"));
            play.Do("click Button_DoTurn");
            // The first Do Turn, with the slider untouched, is refused with the minimum-energy
            // popup.
            Assert.Equal("Spend at least 10 energy on your attack.", play.Text("PopupConfirm(Clone)/Panel_Content/Text_Popup"));
            Fight.Dismiss(play);
            play.Do("slide EnergySlider 0.6").Do("click Button_DoTurn");
            // 0.6 of the slider goes past the first card's limit of 70. 0.3 stays within it and is
            // accepted.
            Assert.StartsWith("Don't spend more than 70", play.Text("PopupConfirm(Clone)/Panel_Content/Text_Popup"));
            Fight.Dismiss(play);
            play.Do("slide EnergySlider 0.3").Do("click Button_DoTurn");
            Fight.Until(play, () => play.Said("The ability your enemy just used is highlighted.") && !Fight.Shown("Blur"));
            Fight.Dismiss(play);
            // Cleared here so the stone hint asserted next can only come from the second turn.
            play.Changes.Clear();
            Fight.PickCard(play);
            Fight.Dismiss(play);
            Assert.True(play.Said("Switch on your stone before you attack."));
            play.Do("slide EnergySlider 0.3").Do("click Button_DoTurn");
            // The same 0.3 that passed on the first card is refused now, until the stone is
            // switched on.
            Assert.Equal("Switch on your stone before you attack.", play.Text("PopupConfirm(Clone)/Panel_Content/Text_Popup"));
            Fight.Dismiss(play);
            play.Do("click Use Stone").Do("click Button_DoTurn");
            // Rounds three and four use the stone and half the slider, and each starts by
            // dismissing a tutorial text.
            for (int round = 3; round <= 4; round++)
            {
                Fight.Until(play, () => play.Text("Turn") == "YOUR TURN" && !Fight.Shown("Blur"));
                Fight.Dismiss(play);
                Fight.PickCard(play);
                play.Do("click Use Stone").Do("slide EnergySlider 0.5").Do("click Button_DoTurn");
            }
            Fight.Until(play, () => play.Text("Lose_Text") != null);
            Assert.True(play.Said("Keep playing until you win!"));
            // Play Again is disabled when the tutorial match ends.
            Assert.False(DalnolinPlayer.Commands.Resolve("Button_Play_Again").GetComponent<UnityEngine.UI.Button>().interactable);
        }
    }
}
