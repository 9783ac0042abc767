/*
 * Drives the betting lobby: it lists open bet matches, lets the user accept one, and lets the user
 * place a bet of their own. GetMatchesData polls the match list every three seconds and rebuilds
 * the grid through SetMatchData. It also refreshes userInfo, which the bet-amount steppers use as
 * their upper limit. Accepting and placing both go through popups that slide on and off screen. On
 * success they fill the static Matching fields and load the FindingMatch scene. Fragment amounts
 * move between the server and the display at a scale of 10^8 units per fragment.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Dalnolin.Data;
using Dalnolin.Http;
using Dalnolin.Params;
using Dalnolin.Utils;
using Mgl;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Random = System.Random;

public class BetMatchs : MonoBehaviour
{
    public GameObject PanelMatch, Opacity, PlaceBet, AcceptMatch;
    public GridLayoutGroup Grid;
    public Text Title;
    public Button AcceptMatchButton, PlaceBetButton;
    I18n i18n;
    /// <summary>
    /// One client is shared by every request in this class. Each caller reads response straight
    /// after yielding on its own request.
    /// </summary>
    private DalnolinHttp dalnolinHttp = new DalnolinHttp(new Http(), null);
    private UserStorage userStorage = new UserStorage();
    private Dalnolin.Params.Params paramaters = new Dalnolin.Params.Params();
    /// <summary>
    /// The stored user, reloaded on every poll. The increase steppers read its fragment balance.
    /// </summary>
    private Dalnolin.Data.User userInfo;

    public void Start()
    {
        i18n = I18n.Instance;
        Title.text = i18n.__("Matches");
        ShowMatches();
    }

    public void ShowMatches()
    {
        StartCoroutine(GetMatchesData());
    }

    /// <summary>
    /// Polls forever by starting a new copy of itself after each fetch and wait, so only one copy
    /// runs at a time. It stops only when the object is destroyed or its coroutines are stopped.
    /// </summary>
    public IEnumerator GetMatchesData()
    {
        userInfo = userStorage.RetrieveUserInfo();
        yield return dalnolinHttp.Get($"{paramaters.ApiUrl}/matching/bet");
        SetMatchData(GameUtils.GetMatchesFromJson(dalnolinHttp.response.Body));
        yield return new WaitForSeconds(3);
        StartCoroutine(GetMatchesData());
    }

    public void SetMatchData(Match[] matches)
    {
        foreach (Transform child in Grid.transform)
        {
            Destroy(child.gameObject);
        }

        Vector3 vector3 = new Vector3(1, 1, 1);

        foreach (var match in matches)
        {
            GameObject matchObject = Instantiate(PanelMatch, transform.position, Quaternion.identity);
            UnityEngine.Events.UnityAction buttonOK = delegate { ShowMatchDetails(match); };
            matchObject.GetComponent<Button>().onClick.RemoveAllListeners();
            matchObject.GetComponent<Button>().onClick.AddListener(buttonOK);
            // Text children are addressed by index, so the prefab's child order must match: 0
            // name, 1 rank, 2 character, 3 class, 4 level label, 5 level, 7 amount, 8 score label,
            // 9 score. Index 6 is not written.
            matchObject.transform.GetChild(0).GetComponent<Text>().text = match.user.username;
            matchObject.transform.GetChild(1).GetComponent<Text>().text = i18n.__(match.user.elo.rank);
            matchObject.transform.GetChild(2).GetComponent<Text>().text = match.user.character.name;
            matchObject.transform.GetChild(3).GetComponent<Text>().text =
                i18n.__(GetClassName(match.user.character.classId));
            matchObject.transform.GetChild(4).GetComponent<Text>().text = i18n.__("L") + ".";
            matchObject.transform.GetChild(5).GetComponent<Text>().text = match.user.character.exp.level.ToString();
            // The server amount is converted to fragments by double division. For example,
            // 150000000 shows as 1.5.
            matchObject.transform.GetChild(7).GetComponent<Text>().text =
                (match.amount / Math.Pow(10, 8)).ToString();
            matchObject.transform.GetChild(8).GetComponent<Text>().text = i18n.__("Score");
            matchObject.transform.GetChild(9).GetComponent<Text>().text = match.user.elo.current.ToString();

            matchObject.transform.SetParent(Grid.transform);
            matchObject.transform.localScale = vector3;
        }
    }

    private void ShowMatchDetails(Match match)
    {
        OpenAcceptMatchPopUp();
        AcceptMatch.transform.Find("Accept_Match_Container").Find("Title").GetComponent<Text>().text =
            i18n.__("AreYouSure");
        string desc = i18n.__("Wanna_Accept") + " " + match.user.username + " " + i18n.__("For") +
                      " " + match.amount / Math.Pow(10, 8) + " " + i18n.__("DalnolinFragments");
        AcceptMatch.transform.Find("Accept_Match_Container").Find("Description").GetComponent<Text>().text = desc;
        // The listener captures this match's id. It replaces the previous one below, so the Accept
        // button only ever targets the last match selected.
        UnityEngine.Events.UnityAction buttonOK = delegate { StartCoroutine(AcceptMatchCall(match.id)); };
        AcceptMatch.transform.Find("Accept_Match_Container").Find("Button_Play").Find("Text_Buy")
            .GetComponent<Text>().text = i18n.__("Accept");
        AcceptMatchButton.GetComponent<Button>().onClick.RemoveAllListeners();
        AcceptMatchButton.GetComponent<Button>().onClick.AddListener(buttonOK);
    }

    public IEnumerator AcceptMatchCall(string matchId)
    {
        // The popup closes before the request, so the user cannot click Accept again while the
        // call is pending.
        CloseAcceptMatchPopUp();
        var data = new Dictionary<string, string> { };
        yield return dalnolinHttp.Post($"{paramaters.ApiUrl}/matching/bet/{matchId}", Http.DictionaryToJson(data));

        if (dalnolinHttp.response.StatusCode == 201)
        {
            // Once the match is accepted, the game data is fetched from /games and handed to
            // FindingMatch through Matching.gameData.
            yield return dalnolinHttp.Get($"{paramaters.ApiUrl}/games");

            if (dalnolinHttp.response.StatusCode == 200)
            {
                Matching.gameData = dalnolinHttp.response.Body;
                Matching.type = Matching.Type.BET;
                SceneManager.LoadScene("FindingMatch");
                yield return null;
            }
        }
        else if (dalnolinHttp.response.StatusCode == 403)
        {
            PopupConfirm.Show(i18n.__("Alert"), i18n.__("NotEnoughFragments"));
            yield break;
        }

        PopupConfirm.Show(i18n.__("Error"), i18n.__("InternalError"));
    }

    public IEnumerator PlaceBetInListCall()
    {
        ClosePlaceBetPopUp();
        Text fragment = PlaceBet.transform.Find("Placing_Bet_Container").Find("Fragment_Amount").GetComponent<Text>();
        var data = new JObject();

        // The typed fragments are scaled to server units and rounded. For example, "2.5" gives
        // 250000000, and "0" is rejected just below before any request is made.
        int betAmount = (int)Math.Round(Double.Parse(fragment.text) * 100_000_000);

        if (betAmount == 0)
        {
            PopupConfirm.Show(i18n.__("Alert"), i18n.__("Bet0Amount"));
            yield break;
        }

        data.Add(new JProperty("amount", betAmount));
        yield return dalnolinHttp.Post($"{paramaters.ApiUrl}/matching/bet/", data.ToString());

        if (dalnolinHttp.response.StatusCode == 201)
        {
            // Placing a bet supplies no game data, only the amount. The accept path does the
            // reverse.
            Matching.gameData = null;
            Matching.betAmount = betAmount;
            Matching.type = Matching.Type.BET;
            SceneManager.LoadScene("FindingMatch");
            yield return null;
        }
        else if (dalnolinHttp.response.StatusCode == 403)
        {
            PopupConfirm.Show(i18n.__("Alert"), i18n.__("NotEnoughFragments"));
        }
        else
        {
            PopupConfirm.Show(i18n.__("Error"), i18n.__("InternalError"));
        }
    }

    public void GoBack()
    {
        SceneManager.LoadScene("MainMenu");
    }

    public void ClosePlaceBetPopUp()
    {
        Opacity.SetActive(false);
        RectTransform rt = PlaceBet.GetComponent<RectTransform>();
        // Popups are parked off screen at x=4000 rather than deactivated, and OpenPlaceBetPopUp
        // brings them back to the origin.
        rt.anchoredPosition = new Vector2(4000, 0);
    }

    public void OpenPlaceBetPopUp()
    {
        // Listeners are replaced rather than added to, so reopening the popup does not stack extra
        // bet submissions.
        UnityEngine.Events.UnityAction buttonOK = delegate { StartCoroutine(PlaceBetInListCall()); };
        PlaceBetButton.GetComponent<Button>().onClick.RemoveAllListeners();
        PlaceBetButton.GetComponent<Button>().onClick.AddListener(buttonOK);
        Opacity.SetActive(true);
        // The amount is reset to "0" on every open, and the steppers start from there.
        PlaceBet.transform.Find("Placing_Bet_Container").Find("Fragment_Amount").GetComponent<Text>().text = "0";
        PlaceBet.transform.Find("Placing_Bet_Container").Find("Title").GetComponent<Text>().text =
            i18n.__("PlaceBet");
        PlaceBet.transform.Find("Placing_Bet_Container").Find("Description").GetComponent<Text>().text =
            i18n.__("BetDesc");
        PlaceBet.transform.Find("Placing_Bet_Container").Find("Button_Opponent").Find("Text")
            .GetComponent<Text>().text = i18n.__("SearchOpponent");
        RectTransform rt = PlaceBet.GetComponent<RectTransform>();
        rt.anchoredPosition = new Vector2(0, 0);
    }

    public void CloseAcceptMatchPopUp()
    {
        Opacity.SetActive(false);
        RectTransform rt = AcceptMatch.GetComponent<RectTransform>();
        rt.anchoredPosition = new Vector2(4000, 0);
    }

    public void OpenAcceptMatchPopUp()
    {
        Opacity.SetActive(true);
        RectTransform rt = AcceptMatch.GetComponent<RectTransform>();
        rt.anchoredPosition = new Vector2(0, 0);
    }

    public void IncreaseDalnolinBetAmountInOne()
    {
        Text fragment = PlaceBet.transform.Find("Placing_Bet_Container").Find("Fragment_Amount").GetComponent<Text>();

        double value = Double.Parse(fragment.text) + 1;
        // The balance is converted to fragments. The new value is accepted only if it is strictly
        // below the balance. With 250000000 units (2.5 fragments), stepping from 1.5 to 2.5 is
        // refused, and the text stays 1.5.
        double userFragments = (userInfo.fragments / Math.Pow(10, 8));

        if (value < userFragments)
        {
            fragment.text = value.ToString("F1");
        }
    }

    public void DecreaseDalnolinBetAmountInOne()
    {
        Text fragment = PlaceBet.transform.Find("Placing_Bet_Container").Find("Fragment_Amount").GetComponent<Text>();
        double value = Double.Parse(fragment.text) - 1;
        // Stepping down is floored at "0" and never shows a negative amount. Otherwise it is
        // written with one decimal, like the increase steppers.
        fragment.text = value <= 0 ? "0" : value.ToString("F1");
    }

    public void IncreaseDalnolinBetAmountInOneDecimal()
    {
        Text fragment = PlaceBet.transform.Find("Placing_Bet_Container").Find("Fragment_Amount").GetComponent<Text>();

        // Like the whole-fragment stepper, but with a 0.1 step. For example, a 2.5 balance lets
        // 2.3 rise to 2.4 but refuses 2.5.
        double value = Double.Parse(fragment.text) + 0.1;
        double userFragments = (userInfo.fragments / Math.Pow(10, 8));

        if (value < userFragments)
        {
            fragment.text = value.ToString("F1");
        }
    }

    public void DecreaseDalnolinBetAmountInOneDecimal()
    {
        Text fragment = PlaceBet.transform.Find("Placing_Bet_Container").Find("Fragment_Amount").GetComponent<Text>();
        double value = Double.Parse(fragment.text) - 0.1;
        fragment.text = value <= 0 ? "0" : value.ToString("F1");
    }

    public string GetClassName(string classId)
    {
        // A linear search over the stored classes. The first id match wins, and an empty string is
        // returned when none matches.
        Dalnolin.Data.Class[] classes = userStorage.RetrieveClasses();

        string className = string.Empty;

        foreach (var cls in classes)
        {
            if (cls.id == classId)
            {
                className = cls.name;
                break;
            }
        }

        return className;
    }
}
