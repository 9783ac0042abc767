/*
 * Drives the game's main menu screen. Start draws the cached user's profile, rank bar and
 * character grid from UserStorage, then launches coroutines that fetch user and shop data from the
 * API and check for a match already in progress; each response is written to storage only on
 * status 200. Button handlers toggle the notifications, user stats and hero stats panels so at
 * most one is opened at a time, slide the options panel on or off screen, and load other scenes.
 * Match entry points set the static Matching fields and go through LoadScene, which first checks
 * connectivity. Update runs two timers: one replays the hero's attack animation, the other rotates
 * the notification ticker.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System;
using Mgl;
using Dalnolin.Utils;
using Dalnolin.Http;
using Dalnolin.Data;
using Dalnolin.Params;
using Newtonsoft.Json.Linq;
using UnityEngine.Networking;

public class MainMenu : MonoBehaviour
{
    private I18n i18n;

    public Text GoldAmount;
    public Text DalnolinAmount;
    public Text Username;
    public GameObject PreviousRank;
    public Text CurrentRank;
    public Image FillCurrentRank;
    public GameObject NextRank;
    public Text ArksNumber;
    public Text LastNotification;
    public GameObject Notifications;
    public GameObject UserStats;
    public GameObject HeroStats;
    public GameObject NotificationPrefab;
    public GameObject NotificationsGrid;
    public Text PlayText;
    public GameObject Menu;
    public GameObject PlayMenu;
    public GameObject Opacity;
    public GameObject GoToGamePopUp;
    public Button GoToGameButton;

    public Text HeroName;


    public Text HeroClass;

    public Image FillRank;
    public Text FillTextRank;

    public Image FillLevel;
    public Text FillTextLevel;

    public Animator HeroAnimator;
    /// <summary>
    /// Seconds between replays of the hero's "Attack" state, counted by Update.
    /// </summary>
    public float animator_period = 8f;

    public Text HealthBase;
    public Text HealthPlus;
    public Text HealthTotal;

    public Text EnergyBase;
    public Text EnergyPlus;
    public Text EnergyTotal;

    public GridLayoutGroup Grid;

    public GameObject SelectedHero;
    public GameObject MyHero;
    public GameObject AddHero;

    public Button musicOption;
    public Button voiceOption;

    UserStorage userStorage;

    public Text version;
    Params paramaters;

    /// <summary>
    /// Mirrors whether the options panel is on screen; OpenOptions and CloseOptions each flip it,
    /// and Escape in Update chooses between them from its value.
    /// </summary>
    bool isOptions;

    /// <summary>
    /// Starts at -1 so the first PrintNotifications call advances it to 0 and shows the first
    /// notification.
    /// </summary>
    int notification_lastindex = -1;
    /// <summary>
    /// Both next-action times start at 0, so each timer in Update fires on the first frame where
    /// Time.time is above 0.
    /// </summary>
    private float animator_nextActionTime = 0.0f;
    private float notification_nextActionTime = 0.0f;
    private float notification_period = 10f;

    public void Start()
    {
        i18n = I18n.Instance;

        userStorage = new UserStorage();

        // RefreshUser yields on a network request, so ShowUserData and PrintUserStats below render
        // the user data cached from before this request. A 200 reply is only saved to storage, not
        // shown, until the scene loads again.
        StartCoroutine(RefreshUser());

        ShowUserData(userStorage.RetrieveUserInfo());

        paramaters = new Params();
        version.text = "v" + paramaters.CurrentVersion;

        PrintUserStats();

        // Started only after paramaters is assigned, because a coroutine runs up to its first
        // yield at once and RefreshShop reads paramaters.ApiUrl in that first step.
        StartCoroutine(RefreshShop());

        // Flips the stored music setting, then shows or hides the checkmark image (the button's
        // first grandchild) to match the new value.
        musicOption.onClick.AddListener(delegate
        {
            SettingsStorage.EnableOrDisableMusic();
            musicOption.transform.GetChild(0).transform.GetChild(0).GetComponent<Image>().gameObject.SetActive(SettingsStorage.IsMusicEnabled());
        });

        // Sets the checkmark's starting state from storage before any click.
        musicOption.transform.GetChild(0).transform.GetChild(0).GetComponent<Image>().gameObject.SetActive(SettingsStorage.IsMusicEnabled());

        voiceOption.onClick.AddListener(delegate
        {
            SettingsStorage.EnableOrDisableVoices();
            voiceOption.transform.GetChild(0).transform.GetChild(0).GetComponent<Image>().gameObject.SetActive(SettingsStorage.AreVoicesEnabled());
        });

        voiceOption.transform.GetChild(0).transform.GetChild(0).GetComponent<Image>().gameObject.SetActive(SettingsStorage.AreVoicesEnabled());

        StartCoroutine(CheckIfUserAlreadyInMatch());
    }

    IEnumerator RefreshShop()
    {
        DalnolinHttp http = new DalnolinHttp(new Dalnolin.Http.Http());

        // Items and abilities are fetched one after the other on the same http object. Each body
        // is saved only on 200, and a failed first request does not stop the second.
        yield return http.Get(paramaters.ApiUrl + "/shop/items");
        if (http.response.StatusCode == 200)
            userStorage.SaveShopItems(http.response.Body);

        yield return http.Get(paramaters.ApiUrl + "/shop/abilities");
        if (http.response.StatusCode == 200)
            userStorage.SaveShopAbilities(http.response.Body);
    }

    IEnumerator RefreshNotifications()
    {
        DalnolinHttp http = new DalnolinHttp(new Dalnolin.Http.Http());

        yield return http.Get(paramaters.ApiUrl + "/notifications");

        if (http.response.StatusCode == 200)
            userStorage.SaveNotifications(http.response.Body);
    }

    IEnumerator RefreshUser()
    {
        DalnolinHttp http = new DalnolinHttp(new Dalnolin.Http.Http());
        // Uses its own Params because Start launches this coroutine before the paramaters field is
        // assigned.
        Params parameters = new Params();
        yield return http.Get(parameters.ApiUrl + "/users");

        if (http.response.StatusCode == 200)
            userStorage.SaveUserInfo(http.response.Body);
    }

    public void GoToHeroes()
    {
        SceneManager.LoadScene("Profile");
    }

    public void GoToRanking()
    {
        SceneManager.LoadScene("Ranking");
    }

    public void GoToTutorial() {
        Matching.gameData = null;
        Matching.betAmount = null;
        Matching.type = Matching.Type.TUTORIAL;
        LoadScene("FindingMatch");
    }

    public void GoToMatching()
    {
        SceneManager.LoadScene("PlayMenu");
    }

    public void GoToWallet()
    {
        SceneManager.LoadScene("Wallet");
    }

    public void GoToCredits()
    {
        SceneManager.LoadScene("Credits");
    }

    public void GoToClans()
    {
        SceneManager.LoadScene("Clans");
    }

    public void CloseGame()
    {
        Application.Quit();
    }

    public void CloseOptions()
    {
        // Finds the panel by name on each call and moves it 2000 units right, off the visible
        // canvas, instead of deactivating it.
        GameObject go = GameObject.Find("Options");
        RectTransform comp = go.GetComponent<RectTransform>();
        comp.anchoredPosition = (new Vector2(2000, 0));
        isOptions = !isOptions;
    }

    public void OpenOptions()
    {
        GameObject go = GameObject.Find("Options");
        RectTransform comp = go.GetComponent<RectTransform>();
        comp.anchoredPosition = (new Vector2(0, 0));
        isOptions = !isOptions;
    }

    public void ToogleNotifications()
    {
        if (Notifications.activeSelf)
        {
            Notifications.SetActive(false);
        }
        else
        {
            UserStorage storage = new UserStorage();
            // A null result becomes an empty array, so the grid is still cleared and the panel
            // opens empty.
            Notification[] notifications = storage.RetrieveNotifications() ?? new Notification[0];

            foreach (Transform child in NotificationsGrid.transform)
            {
                // Destroy takes effect at the end of the frame, so the old rows are gone before
                // the next render.
                GameObject.Destroy(child.gameObject);
            }

            Vector3 buttonScale = new Vector3(1, 1, 1);
            foreach (Notification notification in notifications)
            {

                GameObject notificationInstance = Instantiate(NotificationPrefab, transform.position, Quaternion.identity);

                notificationInstance.transform.Find("Title").GetComponent<Text>().text = notification.title;
                // The unread marker is hidden by default and turned back on only for unread
                // notifications. Only unread rows get a click listener that marks them read.
                notificationInstance.transform.Find("Read").GetComponent<Image>().enabled = false;

                if (!notification.read)
                {
                    notificationInstance.transform.Find("Read").GetComponent<Image>().enabled = true;
                    notificationInstance.GetComponent<Button>().onClick.AddListener(delegate
                    {
                        // The foreach variable is captured per iteration, so each row sends its
                        // own notification id.
                        StartCoroutine(ReadNotification(notification.id));
                    });
                }

                // SetParent keeps world scale by default, so the scale is reset to 1 afterwards so
                // the row takes the grid's scale.
                notificationInstance.transform.SetParent(NotificationsGrid.transform);
                notificationInstance.transform.localScale = buttonScale;
            }

            Notifications.SetActive(true);
            UserStats.SetActive(false);
            HeroStats.SetActive(false);
        }
    }

    /// <summary>
    /// Opening one stats panel closes the other two; closing it leaves them as they are.
    /// </summary>
    public void ToogleUserStats()
    {
        if (UserStats.activeSelf)
        {
            UserStats.SetActive(false);
        }
        else
        {
            UserStats.SetActive(true);
            HeroStats.SetActive(false);
            Notifications.SetActive(false);
        }
    }

    public void ToogleHeroStats()
    {
        if (HeroStats.activeSelf)
        {
            HeroStats.SetActive(false);
        }
        else
        {
            HeroStats.SetActive(true);
            UserStats.SetActive(false);
            Notifications.SetActive(false);
        }
    }

    public IEnumerator ReadNotification(string id)
    {
        DalnolinHttp http = new DalnolinHttp(new Dalnolin.Http.Http());

        Dictionary<string, string> data = new Dictionary<string, string>();

        Params paramaters = new Params();

        // Sends a PUT with an empty JSON object as the body.
        yield return http.Put(paramaters.ApiUrl + "/notifications/" + id + "/read", Dalnolin.Http.Http.DictionaryToJson(data));

        // On any code other than 200 an error popup is shown, but the notification list is still
        // refetched and redrawn.
        if (http.response.StatusCode != 200)
        {
            PopupConfirm.Show(i18n.__("Error"), i18n.__("InternalError"));
        }

        // Waits for RefreshNotifications to finish, so storage holds the new read states before
        // the panel is redrawn.
        yield return RefreshNotifications();

        // If the panel is open, the first call closes it and the second rebuilds it from the
        // refreshed storage and reopens it. If it was closed by the time the request finished, the
        // pair opens it and then closes it again.
        this.ToogleNotifications();
        this.ToogleNotifications();
    }

    public void OpenShop()
    {
        // Tells the Shop scene, through a static field, which tab to open.
        Shop.lastType = "ITEMS";
        SceneManager.LoadScene("Shop");
    }

    public void OpenMarket()
    {
        SceneManager.LoadScene("Market");
    }

    public void Logout()
    {
        UserStorage userStorage = new UserStorage();
        userStorage.Logout();
        SceneManager.LoadScene("Login");
    }

    public void PrintUserStats()
    {
        UserStorage storage = new UserStorage();
        User user = storage.RetrieveUserInfo();


        // The rank in parentheses comes from the stored user.elo.rank. The rank bar below uses
        // ELOUtils on the current elo instead.
        Username.GetComponentInChildren<Text>().text = user.username + " (" + i18n.__(user.elo.rank) + ')';
        GoldAmount.GetComponentInChildren<Text>().text = user.gold.ToString();

        // Fragments are divided by 10^8 and printed with eight decimals, e.g. 250000000 becomes
        // "2.50000000".
        double fragmentsHumanReadable = user.fragments / (Math.Pow(10, 8));
        DalnolinAmount.GetComponent<Text>().text = fragmentsHumanReadable.ToString("F8");

        int elo = user.elo.current;
        string prevRank = ELOUtils.GetPreviousRank(elo);
        string currentRank = ELOUtils.GetRank(elo);
        string nextRank = ELOUtils.GetNextRank(elo);

        // With no previous rank the widget is hidden; otherwise it shows the localized rank name.
        if (prevRank == null)
        {
            PreviousRank.SetActive(false);
        }
        else
        {
            PreviousRank.GetComponentInChildren<Text>().text = i18n.__(prevRank);
        }

        CurrentRank.GetComponentInChildren<Text>().text = i18n.__(currentRank);

        // Fill is progress inside the current rank: (current - base) / (current + left - base).
        // For example, current 1250, baseElo 1200 and left 50 gives 5000 / 100 = 50, then 50 /
        // 100.0f = 0.5. When the fields are integers, the first division truncates to a whole
        // percent. A current of 0 shows an empty bar directly.
        if (user.elo.current == 0)
            FillCurrentRank.fillAmount = 0;
        else
            FillCurrentRank.fillAmount = (user.elo.current - user.elo.baseElo) * 100 / (user.elo.current + user.elo.left - user.elo.baseElo) / 100.0f;

        if (nextRank == null)
        {
            NextRank.SetActive(false);
        }
        else
        {
            NextRank.GetComponentInChildren<Text>().text = i18n.__(nextRank);
        }

        // The count shown is the length of the user's arks array.
        ArksNumber.GetComponent<Text>().text = user.arks.Length.ToString();
    }

    public void GoToArks()
    {
        SceneManager.LoadScene("Arks");
    }

    public void ShowUserData(User allUserInfo)
    {
        Vector3 buttonScale = new Vector3(1, 1, 1);
        // Stores the selected character id in a static holder that other scenes can read.
        CharacterIDHolder.id = allUserInfo.characterId;
        int counter = 0;

        // The grid is rebuilt from scratch on each call, so SetDefaultCharacter can call this
        // again without duplicating tiles.
        foreach (Transform child in Grid.transform)
        {
            GameObject.Destroy(child.gameObject);
        }

        foreach (Dalnolin.Data.Character character in allUserInfo.characters)
        {

            // The selected character fills the hero panel and gets a SelectedHero tile with no
            // click handler. Every other character gets a clickable MyHero tile.
            if (allUserInfo.characterId.Equals(character.id))
            {
                HeroName.GetComponentInChildren<Text>().text = character.name + " (" + ClassUtils.GetLocalizedClassName(character.classId) + ")";

                Animator animationController = HeroAnimator.GetComponent<Animator>();

                // The animator controller is loaded from Resources by class name and skin. The
                // same class name picks the hexagon sprite for the tile.
                animationController.runtimeAnimatorController = Resources.Load<RuntimeAnimatorController>("Animations/" + ClassUtils.GetClassName(character.classId) + "/" + character.skin + "/Controller");

                GameObject gridInstance = Instantiate(SelectedHero, transform.position, Quaternion.identity);

                Sprite my_sprite = Resources.Load<Sprite>("Images/Classes/" + ClassUtils.GetClassName(character.classId) + "_Hexagon");

                gridInstance.transform.GetChild(0).GetComponent<Image>().sprite = my_sprite;
                gridInstance.transform.GetChild(1).GetChild(0).GetComponent<Text>().text = i18n.__("L") + ". " + character.exp.level;

                gridInstance.transform.SetParent(Grid.transform);
                gridInstance.transform.localScale = buttonScale;

                FillTextLevel.GetComponentInChildren<Text>().text = character.exp.level.ToString();

                // Same progress formula as the rank bar, applied to experience within the current
                // level; exp.current of 0 shows an empty bar.
                if (character.exp.current == 0)
                    FillLevel.fillAmount = 0;
                else
                    FillLevel.fillAmount = (character.exp.current - character.exp.baseExp) * 100 / (character.exp.current + character.exp.left - character.exp.baseExp) / 100.0f;

                HealthBase.GetComponentInChildren<Text>().text = character.life.ToString();
                EnergyBase.GetComponentInChildren<Text>().text = character.energy.ToString();

                // Adds up the life and energy bonuses of all equipped items. For example, base
                // life 100 with items of +20 and +5 shows "+25" and "=  125".
                int life = 0;
                int energy = 0;
                foreach (Dalnolin.Data.Item i in character.items)
                {
                    life = life + i.life;
                    energy = energy + i.energy;
                }

                HealthPlus.GetComponentInChildren<Text>().text = "+" + life.ToString();
                EnergyPlus.GetComponentInChildren<Text>().text = "+" + energy.ToString();

                HealthTotal.GetComponentInChildren<Text>().text = "=  " + (character.life + life).ToString();
                EnergyTotal.GetComponentInChildren<Text>().text = "=  " + (character.energy + energy).ToString();
            }
            else
            {
                GameObject gridInstance = Instantiate(MyHero, transform.position, Quaternion.identity);

                // The lambda captures this iteration's character, so each tile selects its own
                // character.
                UnityEngine.Events.UnityAction action = () =>
                {
                    StartCoroutine(SetDefaultCharacter(character.id));
                };

                gridInstance.GetComponent<Button>().onClick.AddListener(action);

                Sprite my_sprite = Resources.Load<Sprite>("Images/Classes/" + ClassUtils.GetClassName(character.classId) + "_Hexagon");

                gridInstance.transform.GetChild(0).GetComponent<Image>().sprite = my_sprite;
                gridInstance.transform.GetChild(1).GetChild(0).GetComponent<Text>().text = i18n.__("L") + ". " + character.exp.level;
                gridInstance.transform.SetParent(Grid.transform);
                gridInstance.transform.localScale = buttonScale;
            }

            counter += 1;
        }

        // Add-hero tiles pad the grid to three slots, or two when there is exactly one character.
        // Zero characters give 3 tiles, one gives 1 (i from 1 to 2), two give 1, and three or more
        // give none.
        int repeats = 3;

        if (counter == 1)
        {
            repeats = 2;
        }

        for (int i = counter; i < repeats; i++)
        {
            GameObject gridInstance = Instantiate(AddHero, transform.position, Quaternion.identity);

            UnityEngine.Events.UnityAction action = () =>
            {
                // Loads SelectClass directly, without the connectivity check in LoadScene.
                SceneManager.LoadScene("SelectClass");
            };

            gridInstance.GetComponent<Button>().onClick.AddListener(action);

            gridInstance.transform.SetParent(Grid.transform);
            gridInstance.transform.localScale = buttonScale;
        }
    }

    public IEnumerator SetDefaultCharacter(string id)
    {
        // The selected hero is redrawn locally before the server call, so the UI changes at once.
        // The cached user is only replaced after a 200 reply to the PUT and to the GET that follows;
        // on other codes the stored characterId keeps its old value.
        User allUserInfo = this.userStorage.RetrieveUserInfo();
        allUserInfo.characterId = id;
        ShowUserData(allUserInfo);

        DalnolinHttp http = new DalnolinHttp(new Dalnolin.Http.Http());

        // This local storage object shadows the field and is the one the reply is saved to.
        UserStorage userStorage = new UserStorage();
        Params paramaters = new Params();

        // The PUT body is the JSON object {"characterId": id}.
        Dictionary<string, string> data = new Dictionary<string, string>{
            { "characterId", id }
        };

        yield return http.Put(paramaters.ApiUrl + "/users", Dalnolin.Http.Http.DictionaryToJson(data));

        if (http.response.StatusCode == 200)
        {
            // The same http object is reused, so after this GET its response holds the GET's
            // status and body.
            yield return http.Get(paramaters.ApiUrl + "/users");
            if (http.response.StatusCode == 200)
                userStorage.SaveUserInfo(http.response.Body);
        }
    }

    public void PrintNotifications()
    {
        UserStorage storage = new UserStorage();
        Notification[] notifications = storage.RetrieveNotifications();

        if (notifications == null || notifications.Length == 0)
        {
            return;
        }

        // Advances round-robin through the stored list and wraps to 0 past the end. With 3
        // notifications the index goes -1, 0, 1, 2, 0. If the list shrinks, an index now out of
        // range also resets to 0.
        notification_lastindex = notification_lastindex + 1;
        if (notification_lastindex >= notifications.Length)
        {
            notification_lastindex = 0;
        }
        LastNotification.text = notifications[notification_lastindex].title;
    }

    public void GoToItems()
    {
        SceneManager.LoadScene("Items");
    }

    public void GoToAbilities()
    {
        SceneManager.LoadScene("Abilities");
    }

    public void GoToSelectClass()
    {
        SceneManager.LoadScene("SelectClass");
    }

    // Update is called once per frame
    void Update()
    {
        if (UnityEngine.Time.time > animator_nextActionTime)
        {
            Animator animationController = HeroAnimator.GetComponent<Animator>();
            // The next time is set before playing, so the attack replays every animator_period
            // seconds measured from this frame.
            animator_nextActionTime = UnityEngine.Time.time + animator_period;

            // Play by state name restarts the Attack state from the start on the base layer.
            animationController.Play("Attack");
        }

        if (UnityEngine.Time.time > notification_nextActionTime)
        {
            // Every 10 seconds the ticker moves to the next notification title from storage; this
            // timer makes no network call.
            notification_nextActionTime = UnityEngine.Time.time + notification_period;
            this.PrintNotifications();
        }

        // Escape flips the options panel based on isOptions.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (isOptions)
            {
                CloseOptions();
            }
            else
            {
                OpenOptions();
            }
        }
    }

    public void TooglePlayMenu()
    {
        // Swaps the main menu for the play menu. While the play menu is open, the button label
        // reads the localized "Cancel".
        if (!PlayMenu.activeSelf)
        {
            Menu.SetActive(false);
            PlayMenu.SetActive(true);
            PlayText.text = (i18n.__("Cancel")).ToUpper();
        }
        else
        {
            Menu.SetActive(true);
            PlayMenu.SetActive(false);
            PlayText.text = (i18n.__("Play")).ToUpper();
        }
    }

    public void PlayMultiplayer()
    {
        // Clears any leftover game data and bet amount so FindingMatch starts a fresh NORMAL match
        // search.
        Matching.gameData = null;
        Matching.betAmount = null;
        Matching.type = Matching.Type.NORMAL;
        LoadScene("FindingMatch");
    }

    public void PlayWithBet()
    {
        // Leaves the Matching fields untouched and opens the bet match list.
        LoadScene("BetMatchs");
    }

    public void PlaySinglePlayer()
    {
        // Only shows a localized alert; no scene is loaded.
        PopupConfirm.Show(i18n.__("Alert"), i18n.__("AlphaDisabled"));
    }

    public void PlayTraining()
    {
        Matching.gameData = null;
        Matching.betAmount = null;
        Matching.type = Matching.Type.TRAINING;
        LoadScene("FindingMatch");
    }

    private void LoadScene(string scene)
    {
        // Only blocks the load when the device reports no network at all. The alert appears and
        // the current scene stays.
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            PopupConfirm.Show(i18n.__("Alert"), i18n.__("CheckInternetConnection") + ".");
            return;
        }

        SceneManager.LoadScene(scene);
    }

    public IEnumerator CheckIfUserAlreadyInMatch()
    {
        DalnolinHttp http = new DalnolinHttp(new Dalnolin.Http.Http());

        Params paramaters = new Params();

        yield return http.Get(paramaters.ApiUrl + "/games");

        // A 200 reply is parsed as the user's current game.
        if (http.response.StatusCode == 200)
        {
            Dalnolin.Data.Game game = Dalnolin.Utils.GameUtils.Parse(http.response.Body);

            // When one player has no userId, p is that player. If its username is "Karma", the
            // game is surrendered with a POST of "{}" and no popup is shown.
            if (game.playerOne.userId == null || game.playerTwo.userId == null)
            {
                Player p = game.playerOne.userId == null ? game.playerOne : game.playerTwo;

                if (p.username == "Karma")
                {
                    yield return http.Post(paramaters.ApiUrl + "/games/surrender", (new JObject()).ToString());
                    yield break;
                }
            }

            // Otherwise the raw response body is handed to the popup so the Play button can resume
            // that game.
            OpenMatchInProgressPopUp(http.response.Body);
        }
    }

    public void GoToGame(string gameData)
    {
        // Only gameData is set; type and betAmount keep whatever values they had before.
        Matching.gameData = gameData;
        LoadScene("FindingMatch");
    }

    public void OpenMatchInProgressPopUp(string gameData)
    {
        // Shows the dimming overlay behind the popup.
        Opacity.SetActive(true);

        UnityEngine.Events.UnityAction action = () =>
        {
            GoToGame(gameData);
        };

        // Clears earlier listeners so repeated calls do not stack several GoToGame handlers on the
        // button.
        GoToGameButton.GetComponent<Button>().onClick.RemoveAllListeners();

        GoToGameButton.GetComponent<Button>().onClick.AddListener(action);

        GoToGamePopUp.transform.Find("Container").Find("Title").GetComponent<Text>().text = i18n.__("Alert").ToUpper();
        GoToGamePopUp.transform.Find("Container").Find("Description").GetComponent<Text>().text = i18n.__("AlreadyInGame");
        GoToGamePopUp.transform.Find("Container").Find("Button_Play").Find("Text_Play").GetComponent<Text>().text = i18n.__("Play").ToUpper();

        RectTransform comp = GoToGamePopUp.GetComponent<RectTransform>();

        // The popup is shown by moving it to the canvas origin, the same way OpenOptions shows the
        // options panel.
        comp.anchoredPosition = (new Vector2(0, 0));
    }
}
