/*
 * Covers the start screen: it loads the class catalogue into PlayerPrefs and moves to Login, or to
 * SelectClass for a stored session without a hero. When the server fails, it shows an error and
 * keeps the stored catalogue.
 */
using Xunit;

namespace Dalnolin.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartScreenLoadsTheCatalogueAndATapOpensLogin()
        {
            using var play = new Play();
            DalnolinPlayer.Host.Open("TapToStart");
            play.Do("tap GotoLogin");
            // The first tap comes right after Host.Open, without the settle that Play.Open adds,
            // and leaves the scene on TapToStart.
            Assert.Equal("TapToStart", play.Scene);
            Assert.Equal("TAP TO START", play.Text("taptostart"));
            Assert.NotEqual("", UnityEngine.PlayerPrefs.GetString("Classes"));
            play.Do("tap GotoLogin").Do("wait 0.1");
            Assert.Equal("Login", play.Scene);
            Assert.True(play.Said("sound MusicMenu: playing"));
        }

        [Fact]
        public void AStoredSessionWithNoHeroGoesToSelectClass()
        {
            using var play = new Play();
            play.SignIn(play.Account("starter"));
            play.Open("TapToStart");
            Assert.Equal("SelectClass", play.Scene);
        }

        [Fact]
        public void AServerErrorAtStartIsShownAndKeepsTheStoredCatalogue()
        {
            using var play = new Play();
            play.Open("TapToStart");
            string classes = UnityEngine.PlayerPrefs.GetString("Classes");
            // Pointing the API URL at a path the server lacks makes the start requests fail.
            System.Environment.SetEnvironmentVariable("DALNOLIN_API_URL", play.Url + "/gone");
            play.Open("TapToStart");
            Assert.True(play.Said("Text_Popup: " + Mgl.I18n.Instance.__("InternalError")));
            Assert.Equal("ERROR", play.Text("taptostart"));
            Assert.Equal(classes, UnityEngine.PlayerPrefs.GetString("Classes"));
        }
    }
}
