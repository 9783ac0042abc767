/*
 * Runs the matchmaking screen. Start either uses a game already held in gameData or starts
 * polling: every two seconds it posts to the matching endpoint chosen by the static type, and
 * after a 201 it fetches /games until a 200 body arrives. That body goes through the main-thread
 * dispatcher, is parsed into GameHolder.game, and drives a versus display before the Game scene
 * loads. Start reads the static fields type, betAmount and gameData, so they must be set before
 * this scene starts. GoBack stops polling, deletes the request and returns to MainMenu.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using UnityEngine.SceneManagement;
using System;
using Dalnolin.Data;
using Dalnolin.Http;
using Dalnolin.Utils;
using Dalnolin.Params;
using i18n = Mgl.I18n;

public class Matching : MonoBehaviour
{
    private User allUserInfo;
    private Params paramaters;
    private i18n i18n;

    public enum Type { BET, TRAINING, TUTORIAL, NORMAL };

    public Text searchingmatch;
    public Text cancel;

    public AudioSource readySound;
    public AudioSource goSound;

    public static Type type = Type.NORMAL;

    public GameObject cancelButton;
    public Text mainText;
    private bool MatchCanceled;

    /// <summary>
    /// When this is non-null at Start, polling is skipped and this JSON is parsed as the game.
    /// </summary>
    public static string gameData;
    /// <summary>
    /// GoBack picks the bet cancel endpoint whenever this is non-null, whatever the type.
    /// </summary>
    public static int? betAmount;

    public void Start()
    {
        
        i18n = i18n.Instance;
        searchingmatch.text = i18n.__("SearchingMatch").ToUpper();
        cancel.text = i18n.__("Cancel").ToUpper();
        if (type == Type.TRAINING || type == Type.TUTORIAL) 
        {
            searchingmatch.text = i18n.__("Loading").ToUpper();
        }
        paramaters = new Params();
        UserStorage userStorage = new UserStorage();
        allUserInfo = userStorage.RetrieveUserInfo();

        if (gameData == null)
            StartCoroutine(StartMatching());
        else
            GoToGame(gameData);
    }

    /// <summary>
    /// Hides the cancel button first, so the match can no longer be aborted once a game is found.
    /// </summary>
    IEnumerator GoToGameInMainThread(string data)
    {
        cancelButton.SetActive(false);

        if (type != Type.TRAINING && type != Type.TUTORIAL)
        {
            mainText.text = i18n.__("GameFound").ToUpper();
        }
        
        Handheld.Vibrate();

        GameHolder.game = GameUtils.Parse(data);
        StartCoroutine(MatchedSuccess());
        
        yield return null;
    }

    void GoToGame(string data)
    {
        // Enqueued on UnityMainThreadDispatcher so the UI changes, parsing and coroutines run on
        // Unity's main thread.
        UnityMainThreadDispatcher.Instance().Enqueue(GoToGameInMainThread(data));
    }

    IEnumerator MatchedSuccess()
    {
        yield return new WaitForSeconds(1.0f);
        StartCoroutine(VSAndChangeScene());
    }

    /// <summary>
    /// Finds scene objects by name; if one is missing, GameObject.Find returns null and the access
    /// after it throws.
    /// </summary>
    IEnumerator VSAndChangeScene()
    {
        // Swapping to show related information
        Player playerRight = GameHolder.game.playerOne;
        Player playerLeft = GameHolder.game.playerTwo;
        // The local user always goes on the left (the One objects); the defaults cover the case
        // where the user is playerTwo.
        if (GameHolder.game.playerOne.userId == allUserInfo.id) {
            playerLeft = GameHolder.game.playerOne;
            playerRight = GameHolder.game.playerTwo;
        }

        GameObject VSText = GameObject.Find("Text");
        VSText.GetComponent<Text>().enabled = false;

        Animator playerAnimator = GameObject.Find("HeroOne").GetComponent<Animator>();
        // Loads the controller at Animations/<class name>/<skin>/Controller; a missing asset
        // leaves the animator without a controller.
        playerAnimator.runtimeAnimatorController = Resources.Load("Animations/" + playerLeft.characterClass.name + "/" + playerLeft.characterSkin + "/Controller") as RuntimeAnimatorController;
        GameObject.Find("UsernameOne").GetComponent<Text>().text = playerLeft.username.ToUpper();
        GameObject.Find("HeronameOne").GetComponent<Text>().text = playerLeft.characterName.ToUpper();
        GameObject.Find("LevelOne").GetComponent<Text>().text = i18n.__("Level").ToUpper() + " " + playerLeft.characterExp.level;


        Animator enemyAnimator = GameObject.Find("HeroTwo").GetComponent<Animator>();
        enemyAnimator.runtimeAnimatorController = Resources.Load("Animations/" + playerRight.characterClass.name + "/" + playerRight.characterSkin + "/Controller") as RuntimeAnimatorController;
        GameObject.Find("UsernameTwo").GetComponent<Text>().text = playerRight.username.ToUpper();
        GameObject.Find("HeronameTwo").GetComponent<Text>().text = playerRight.characterName.ToUpper();
        GameObject.Find("LevelTwo").GetComponent<Text>().text = i18n.__("Level").ToUpper() + " " + playerRight.characterExp.level;

        GameObject vs = GameObject.Find("VS");
        RectTransform vsRT = vs.GetComponent<RectTransform>();
        vsRT.anchoredPosition = new Vector2(0, 0);

        // The greeting runs alongside: the go sound starts 1.8 s in, before the 2.5 s wait ends
        // and the Game scene loads.
        StartCoroutine(GreetAndStartMusic());
        yield return new WaitForSeconds(2.5f);

        SceneManager.LoadScene("Game");
    }

    public IEnumerator StartMatching()
    {
        DalnolinHttp dalnolinHttp = new DalnolinHttp(new Http(), null);
        // The flag is checked only at the top of each round, after a request and the two-second
        // wait have finished.
        while (!MatchCanceled)
        {
            if (type == Type.BET)
            {
                JObject data = new JObject();
                data.Add(new JProperty("amount", betAmount));
                yield return dalnolinHttp.Post(paramaters.ApiUrl + "/matching/bet/", data.ToString());
            } else if(type == Type.TRAINING)
            {
                yield return dalnolinHttp.Post(paramaters.ApiUrl + "/matching/training", Http.DictionaryToJson(
                    new Dictionary<string, string>()
                ));
            } else if (type == Type.TUTORIAL)
            {
                yield return dalnolinHttp.Post(paramaters.ApiUrl + "/matching/tutorial", Http.DictionaryToJson(
                    new Dictionary<string, string>()
                ));
            } else
            {
                yield return dalnolinHttp.Post(paramaters.ApiUrl + "/matching", Http.DictionaryToJson(
                    new Dictionary<string, string>()
                ));
            }
            
            // Only a 201 from the post leads to fetching /games, and only a 200 there ends the
            // loop; any other status waits two seconds and posts again.
            if (dalnolinHttp.response.StatusCode == 201)
            {
                yield return dalnolinHttp.Get(paramaters.ApiUrl + "/games");
                if (dalnolinHttp.response.StatusCode == 200)
                {
                    GoToGame(dalnolinHttp.response.Body);
                    break;
                }
            }
            yield return new WaitForSeconds(2.0f);
        }
    }

    public IEnumerator StopMatching()
    {
        // Set before the DELETE so the polling loop stops at its next check; MainMenu loads
        // whatever the DELETE returns.
        MatchCanceled = true;
        DalnolinHttp dalnolinHttp = new DalnolinHttp(new Http(), null);
        yield return dalnolinHttp.Delete(paramaters.ApiUrl + "/matching");
        SceneManager.LoadScene("MainMenu");
    }

    public IEnumerator StopBetMatching()
    {
        MatchCanceled = true;
        DalnolinHttp dalnolinHttp = new DalnolinHttp(new Http(), null);
        yield return dalnolinHttp.Delete(paramaters.ApiUrl + "/matching/bet");
        SceneManager.LoadScene("MainMenu");
    }

    public void GoBack()
    {
        // Shows progress while the cancel request runs.
        cancelButton.GetComponentInChildren<Text>().text = "...";
        if (betAmount != null)
        {
            StartCoroutine(StopBetMatching());
        }
        else
        {
            StartCoroutine(StopMatching());
        }
    }

    IEnumerator GreetAndStartMusic()
    {
        yield return new WaitForSeconds(1);
        
        // With voices off, the coroutine just ends after its one-second wait.
        if(Dalnolin.Utils.SettingsStorage.AreVoicesEnabled())
        {
            readySound.Play();
            yield return new WaitForSeconds(0.8f);
            goSound.Play();
            yield return new WaitForSeconds(0.5f);
        }
    }

}
