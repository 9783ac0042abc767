/*
 * Runs one match screen. Start loads the stored user, wires the stone toggle and the turn button,
 * draws the match held in GameHolder.game and starts a loop that polls the games endpoint every
 * 1.5 seconds. Each poll goes through ParseGameResponse, which compares lastTurnTimestamp with the
 * held match. From that it decides whether the opponent just opened a round, a round closed and
 * must be replayed by ShowBattleAnimation before SetGameData redraws, or only the countdown needs
 * resyncing. A 403 naming no game makes GetResult fetch the match history, replay the final clash
 * and let EndGame show the result panel. GameHolder.game, player, enemyPlayer and GameResult are
 * the shared state, and a non-null GameResult ends both polling and parsing.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Dalnolin.Http;
using Dalnolin.Utils;
using Dalnolin.Data;
using Dalnolin.Params;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;

using Mgl;
using DigitalRuby.RainMaker;

public class Game : MonoBehaviour
{

    /// <summary>
    /// Supplies ApiUrl, the base of every request this class sends except the surrender call, which
    /// builds its own Params.
    /// </summary>
    Params paramaters;
    private I18n i18n;
    /// <summary>
    /// Read from storage in Start. SetGameData compares its id with playerOne.userId to decide
    /// which side of the match is local, so it must be loaded before the first SetGameData call.
    /// </summary>
    private User user;
    /// <summary>
    /// Both are reassigned from the match object on every SetGameData call. Between GameHolder.game
    /// being replaced and the next SetGameData they still hold the previous round, and
    /// ShowBattleAnimation depends on that gap to look up the abilities that were just played.
    /// </summary>
    private Player player;
    private Player enemyPlayer;

    public AudioSource music;

    public Text PlayerName;
    public Text PlayerUsername;
    public GameObject PlayerObject;
    public Animator PlayerAnimator;
    public Animator PlayerEffect;
    public Text playerDamage;
    public Text playerHealth;
    public Text playerEnergy;

    public Image PlayerLifeBar;
    public Text PlayerCurrentLife;
    public Image PlayerPowerBar;
    public Text PlayerCurrentPower;

    public Image PlayerPocket;
    /// <summary>
    /// Name of the local player's first POCKET item, set during SetGameData. SetVersusData uses it
    /// to build the glow sprite path. If a later redraw finds no pocket item, the earlier name
    /// stays.
    /// </summary>
    string PlayerPocketName;

    public Text EnemyName;
    public Text EnemyUsername;
    public GameObject EnemyObject;
    public Animator EnemyAnimator;
    public Animator EnemyEffect;
    public Text enemyDamage;
    public Text enemyHealth;
    public Text enemyEnergy;

    public Image EnemyLifeBar;
    public Text EnemyCurrentLife;
    public Image EnemyPowerBar;
    public Text EnemyCurrentPower;

    public Image EnemyPocket;
    string EnemyPocketName;

    public Text pocketHealthActive;
    public Text pocketEnergyActive;
    public Text pocketDamageActive;
    public Text pocketCostActive;

    public Text pocketHealthPassive;
    public Text pocketEnergyPassive;
    public Text pocketDamagePassive;

    public Text enemyPocketHealthActive;
    public Text enemyPocketEnergyActive;
    public Text enemyPocketDamageActive;
    public Text enemyPocketCostActive;

    public Text enemyPocketHealthPassive;
    public Text enemyPocketEnergyPassive;
    public Text enemyPocketDamagePassive;

    /// <summary>
    /// Seconds left in the current turn. Update lowers it every frame, SetGameData resets it from
    /// game.remainingTime, and ParseGameResponse resyncs it when it drifts more than two seconds
    /// from the server.
    /// </summary>
    public float timeLeft;
    public Text Countdown;

    public Text Turn;

    public GameObject CardDeck;
    public GameObject Card1;
    public GameObject Card2;
    public GameObject Card3;
    public GameObject Card4;

    public GameObject EnemyCardDeck;
    public GameObject EnemyCard1;
    public GameObject EnemyCard2;
    public GameObject EnemyCard3;
    public GameObject EnemyCard4;

    public GameObject masterCard;
    public GameObject enemyMasterCard;

    public Canvas Canvas;
    public GameObject WinPrefab;
    public GameObject LosePrefab;

    public Slider energySlider;

    Vector3 movecardTo;
    Vector3 rotateCardTo;

    GameObject cardToAnimate;
    /// <summary>
    /// Scene position of the enemy master card, captured in Start before anything moves it.
    /// ShowEnemyCardInfoByIndex puts the card back here before it fills it again.
    /// </summary>
    Vector3 cardToAnimateOriginalPosition;

    bool enemyCardToAnimate;

    /// <summary>
    /// Ability currently open in the attack panel, or null when the panel is closed. ShowCardInfo
    /// uses null to choose between full panel setup and just swapping the selected card, and the
    /// turn button sends whatever this holds.
    /// </summary>
    Ability lastAbility;
    /// <summary>
    /// Its activeSelf is the stone-in-use flag. It is sent with the turn and subtracts the stone's
    /// active cost in GetTotalEnergy.
    /// </summary>
    GameObject activeCheckbox;
    GameObject buttonDoTurn;

    /// <summary>
    /// Card object that carries the active frame for the ability in the open round. It is put back
    /// to the normal frame and white tint before another card takes the highlight.
    /// </summary>
    GameObject lastCardPlayed;

    /// <summary>
    /// Null while the match runs. GetResult sets it from the history endpoint, which ends the
    /// OpenGameSocket loop, makes ParseGameResponse ignore later responses, and tells the
    /// post-animation callback to start EndGame.
    /// </summary>
    MatchHistory GameResult;

    /// <summary>
    /// Enemy ability seen when the opponent opened a round. GetResult falls back on it when the
    /// enemy's final card can't be found by diffing their ability lists.
    /// </summary>
    Ability lastEnemyAbility;
    /// <summary>
    /// Set by DoTurn only when the local player already had three used abilities at the moment the
    /// server accepted the turn. GetResult prefers it over diffing the ability lists when it
    /// replays the final clash.
    /// </summary>
    Ability lastPlayedAbility;

    GameObject Blur;
    GameObject Versus;

    GameObject PlayerOneTurnIndicator;
    GameObject PlayerTwoTurnIndicator;
    /// <summary>
    /// Makes GetResult run its body once, even though later polls can keep returning the same 403.
    /// </summary>
    bool GameEnded;
    /// <summary>
    /// True from the moment a timeout post starts. Timeout clears it only when the post fails, so
    /// Update retries on the next frame while timeLeft is still negative. After a successful post
    /// it stays true.
    /// </summary>
    bool TimeoutCalled;
    /// <summary>
    /// Makes EndGame start once, whether it is reached from the battle animation callback or
    /// directly from an abandoned result in GetResult.
    /// </summary>
    bool EndGameCalled;

    /// <summary>
    /// Maps a background name to the weather states it may use. SetBiome fills it and picks one of
    /// each at random.
    /// </summary>
    Dictionary<string, string[]> Biomes = new Dictionary<string, string[]>();

    public SpriteRenderer Background;
    public BaseRainScript RainScript;

    public GameObject Confirm_PopUp;

    /// <summary>
    /// Created only in tutorial mode and null otherwise, so every use sits behind IsTutorial.
    /// </summary>
    private TutorialHelper TutorialHelper;

    // Use this for initialization
    public void Start()
    {
        // Background and rain are chosen before any HUD lookup. They depend on nothing else in
        // Start.
        SetBiome();
        // Blur is fetched through its Image component and hidden at once. PlayerAnimation and
        // EndGame show it later.
        Blur = GameObject.Find("Blur").GetComponent<Image>().gameObject;
        Versus = GameObject.Find("Versus");
        Blur.SetActive(false);
        // Both turn indicators are found by fixed hierarchy paths under the two HUD objects.
        // SetGameData turns exactly one of them on per redraw.
        PlayerOneTurnIndicator = GameObject.Find("HUD").transform.Find("Panel").Find("Turn_Indicator").gameObject;
        PlayerTwoTurnIndicator = GameObject.Find("HUD_Enemy").transform.Find("Enemy_Panel").Find("Turn_Indicator").gameObject;
        // In the tutorial the countdown is hidden. Update still lowers timeLeft but never posts a
        // timeout.
        if (IsTutorial())
        {
            Countdown.gameObject.SetActive(false);
            TutorialHelper = new TutorialHelper();
        }

        paramaters = new Params();
        UserStorage userStorage = new UserStorage();
        i18n = I18n.Instance;
        // The user must be loaded here, before SetGameData below, because that method compares
        // user.id to pick the local side.
        user = userStorage.RetrieveUserInfo();

        // The enemy master card's position is saved before ShowEnemyCardInfo moves it, so that
        // ShowEnemyCardInfoByIndex can restore it.
        cardToAnimateOriginalPosition = enemyMasterCard.transform.position;

        GameObject usePocket = GameObject.Find("Use Stone");
        energySlider = GameObject.Find("EnergySlider").GetComponent<Slider>();
        activeCheckbox = usePocket.transform.GetChild(0).GetComponent<Image>().gameObject;
        // The stone toggle does nothing without a pocket item or when the stone's cost is larger
        // than current energy. For example, energy 5 with cost 8 gives 5 - 8 = -3 and the click is
        // ignored. The check runs before flipping in either direction. After a flip, SetEnergyData
        // rebuilds the slider label, because the total available energy changes by the cost.
        usePocket.GetComponent<Button>().onClick.AddListener(() =>
        {
            if (GetPocketItemFromPlayer(player) == null)
            {
                return;
            }
            if (player.energy.current - GetPocketItemFromPlayer(player).active.cost < 0)
            {
                return;
            }
            activeCheckbox.SetActive(!activeCheckbox.activeSelf);
            SetEnergyData();
        });

        buttonDoTurn = GameObject.Find("Button_DoTurn");
        // Sends the ability open in the panel, the slider's share of the total energy and the
        // stone flag. With current energy 10, a stone cost of 4 switched on and the slider at 0.5,
        // the total is 6 and the energy sent is RoundToInt(3) = 3.
        buttonDoTurn.GetComponent<Button>().onClick.AddListener(() =>
        {
            StartCoroutine(DoTurn(lastAbility, GetCurrentEnergy(GetTotalEnergy()), activeCheckbox.activeSelf));
        });

        // Order matters here. SetGameData assigns player and enemyPlayer, which SetPocketData
        // reads. SetGameData itself needs buttonDoTurn, activeCheckbox and energySlider, which are
        // found above.
        SetGameData(GameHolder.game);
        SetPocketData();

        // Starts the polling loop that drives every later change of match state.
        StartCoroutine(OpenGameSocket());

        if (SettingsStorage.IsMusicEnabled())
        {
            music.Play();
        }
        EndGameCalled = false;
        // The tutorial helper is started again each time ShowCardInfo finishes a full setup and
        // each time a poll sees a new turn timestamp.
        if (IsTutorial())
        {
            StartCoroutine(TutorialHelper.Run());
        }
    }

    /// <summary>
    /// Closes the attack panel by moving it and the master card off-screen to x = 2000 instead of
    /// deactivating them. Clearing lastAbility makes the next ShowCardInfo do a full panel setup.
    /// </summary>
    public void CloseOptions()
    {
        lastAbility = null;
        GameObject content = GameObject.Find("Attack");

        RectTransform rectTransform = content.GetComponent<RectTransform>();

        rectTransform.anchoredPosition = new Vector2(2000, -100);

        masterCard.GetComponent<RectTransform>().anchoredPosition = new Vector2(2000, 0);
    }
    /// <summary>
    /// Waits one second, then posts an empty JSON object to the timeout endpoint. A non-200 status
    /// clears TimeoutCalled, so Update starts another attempt on the next frame while time is still
    /// below zero.
    /// </summary>
    IEnumerator Timeout()
    {
        yield return new WaitForSeconds(1);
        DalnolinHttp dalnolinHttp = new DalnolinHttp(new Http());
        JObject data = new JObject();

        yield return dalnolinHttp.Post(paramaters.ApiUrl + "/games/timeout", data.ToString());

        if (dalnolinHttp.response.StatusCode != 200)
        {
            TimeoutCalled = false;
        }
    }
    // Update is called once per frame
    public void Update()
    {
        // The display rounds while the colour uses the raw value. At 9.6 seconds the label reads
        // 10 but is red and larger. At exactly 10 neither branch runs, so the previous style
        // stays.
        timeLeft -= UnityEngine.Time.deltaTime;
        Countdown.text = "" + Mathf.Round(timeLeft);
        if (timeLeft > 10)
        {
            Countdown.color = Color.white;
            Countdown.fontSize = 60;
        }
        if (timeLeft < 10)
        {
            Countdown.color = Color.red;
            Countdown.fontSize = 70;
        }
        // Below zero outside the tutorial, the label is overwritten every frame. The timeout post
        // and the vibration start only when no post is pending.
        if (timeLeft < 0 && !IsTutorial())
        {
            Countdown.text = "TIMEOUT!";
            if (!TimeoutCalled)
            {
                StartCoroutine(Timeout());
                TimeoutCalled = true;
                Handheld.Vibrate();
            }
        }
    }

    /// <summary>
    /// Sends one play and then fetches the match at once, so the result is parsed without waiting
    /// for the next 1.5-second poll. In the tutorial, TutorialHelper can refuse the play before
    /// anything is sent.
    /// </summary>
    IEnumerator DoTurn(Ability ability, int energy, bool active)
    {
        if (IsTutorial() && !TutorialHelper.CanDoTurn(ability, energy, active))
        {
            yield break;
        }
        // This is the same button as buttonDoTurn. It is disabled only while the post is in
        // flight.
        Button doTurn = GameObject.Find("Button_DoTurn").GetComponent<Button>();
        doTurn.interactable = false;
        DalnolinHttp dalnolinHttp = new DalnolinHttp(new Http());
        JObject data = new JObject();
        data.Add(new JProperty("abilityId", ability.id));
        data.Add(new JProperty("energy", energy));
        data.Add(new JProperty("active", active));

        // The body has abilityId, energy and active, for example an energy of 3 with the stone on
        // gives "energy":3,"active":true.
        yield return dalnolinHttp.Post(paramaters.ApiUrl + "/games", data.ToString());

        if (dalnolinHttp.response.StatusCode == 200)
        {
            // player is the snapshot from before the server applied this turn. A length of 3 is
            // read from that earlier state.
            if (player.usedAbilities.Length == 3)
            {
                lastPlayedAbility = ability;
            }
            CloseOptions();
        }
        // Re-enabled whatever the status. The SetGameData that follows from a changed response
        // sets it again from whose turn it is.
        doTurn.interactable = true;

        // The same DalnolinHttp instance is reused. Its response now holds the GET result, which
        // ParseGameResponse reads.
        yield return dalnolinHttp.Get(paramaters.ApiUrl + "/games");
        ParseGameResponse(dalnolinHttp);
    }

    /// <summary>
    /// Only indexes 0 to 3 fill the card. Any other index leaves the enemy master card at the
    /// position saved in Start.
    /// </summary>
    public void ShowEnemyCardInfoByIndex(int index)
    {
        enemyMasterCard.transform.position = cardToAnimateOriginalPosition;
        if (index == 0)
        {
            ShowEnemyCardInfo(enemyPlayer.abilities[0]);
        }
        else if (index == 1)
        {
            ShowEnemyCardInfo(enemyPlayer.abilities[1]);
        }
        else if (index == 2)
        {
            ShowEnemyCardInfo(enemyPlayer.abilities[2]);
        }
        else if (index == 3)
        {
            ShowEnemyCardInfo(enemyPlayer.abilities[3]);
        }
    }

    /// <summary>
    /// Fills the enemy master card with the ability's localized name, class, description, damage,
    /// skill and cost. The artwork comes from Resources paths built from its type and rarity.
    /// Unlike ShowCardInfo, it touches no buttons or panels.
    /// </summary>
    void ShowEnemyCardInfo(Ability ability)
    {
        enemyMasterCard.transform.Find("Name Card Body").Find("Name Card").GetComponent<Text>().text = i18n.__(ability.name).ToUpper();
        enemyMasterCard.transform.Find("Class Body").Find("Class").GetComponent<Text>().text = ClassUtils.GetLocalizedClassName(ability.characterClassId).ToUpper();
        enemyMasterCard.transform.Find("Image Body").GetComponent<Image>().overrideSprite = Resources.Load<Sprite>("Images/Card/Abilities/" + ability.type);
        enemyMasterCard.transform.Find("Rarity Body").Find("Image").GetComponent<Image>().overrideSprite = Resources.Load<Sprite>("Images/Card/rarity_" + ability.rarity);
        enemyMasterCard.transform.Find("Description Body").Find("Description").GetComponent<Text>().text = AbilityUtils.GetDescription(i18n, ability);
        enemyMasterCard.transform.Find("Damage Body").Find("Damage Number").GetComponent<Text>().text = ability.damage.ToString();
        enemyMasterCard.transform.Find("Skill Body").Find("Skill Number").GetComponent<Text>().text = "x" + ability.skill.ToString();
        enemyMasterCard.transform.Find("Cost Body").Find("Cost Number").GetComponent<Text>().text = i18n.__("Cost") + ": " + ability.cost.ToString();

        // Move card to card position
        enemyMasterCard.transform.localPosition = new Vector2(330f, -40f);
    }

    /// <summary>
    /// Fills the local master card the same way as the enemy one. It then enables the turn button
    /// only for an unused ability on the local player's turn. If the panel is already open, only
    /// lastAbility is swapped. Otherwise it resets the stone and slider, rewrites the pocket texts
    /// and moves the panel and card on-screen.
    /// </summary>
    void ShowCardInfo(Ability ability)
    {
        masterCard.transform.Find("Name Card Body").Find("Name Card").GetComponent<Text>().text = i18n.__(ability.name).ToUpper();
        masterCard.transform.Find("Class Body").Find("Class").GetComponent<Text>().text = ClassUtils.GetLocalizedClassName(ability.characterClassId).ToUpper();
        masterCard.transform.Find("Image Body").GetComponent<Image>().overrideSprite = Resources.Load<Sprite>("Images/Card/Abilities/" + ability.type);
        masterCard.transform.Find("Rarity Body").Find("Image").GetComponent<Image>().overrideSprite = Resources.Load<Sprite>("Images/Card/rarity_" + ability.rarity);
        masterCard.transform.Find("Description Body").Find("Description").GetComponent<Text>().text = AbilityUtils.GetDescription(i18n, ability);
        masterCard.transform.Find("Damage Body").Find("Damage Number").GetComponent<Text>().text = ability.damage.ToString();
        masterCard.transform.Find("Skill Body").Find("Skill Number").GetComponent<Text>().text = "x" + ability.skill.ToString();
        masterCard.transform.Find("Cost Body").Find("Cost Number").GetComponent<Text>().text = i18n.__("Cost") + ": " + ability.cost.ToString();

        // Contains is the LINQ extension over the string array of used ability ids.
        if (player.usedAbilities.Contains(ability.id))
        {
            buttonDoTurn.GetComponent<Button>().interactable = false;
        }
        else
        {
            buttonDoTurn.GetComponent<Button>().interactable = Dalnolin.Utils.GameHolder.game.playerIdTurn == player.userId;
        }

        // With the panel already open, the stone flag, slider value and pocket texts are kept, and
        // only the ability that the turn button will send changes.
        if (lastAbility != null)
        {
            lastAbility = ability;

            return;
        }
        // A fresh panel starts with the stone off and the slider at 0. Unless the slider is moved,
        // the turn sends 0 energy.
        activeCheckbox.SetActive(false);
        energySlider.value = 0;
        SetEnergyData();

        // Attack panel
        // Move card to card position
        GameObject attackContent = GameObject.Find("Attack_Content");

        // These defaults stay visible when the player has no pocket item. With an item, the block
        // below overwrites the four stat lines.
        attackContent.transform.Find("Pocket Title").GetComponent<Text>().text = i18n.__("ActiveAbility").ToUpper();
        attackContent.transform.Find("Use Stone").Find("Text").GetComponent<Text>().text = i18n.__("UseStone").ToUpper();
        attackContent.transform.Find("Pocket Life").Find("Text").GetComponent<Text>().text = "+0 " + i18n.__("OfLife").ToUpper();
        attackContent.transform.Find("Pocket Damage").Find("Text").GetComponent<Text>().text = "+0 " + i18n.__("OfDamage").ToUpper();
        attackContent.transform.Find("Pocket Energy").Find("Text").GetComponent<Text>().text = "+0 " + i18n.__("OfEnergy").ToUpper();
        attackContent.transform.Find("Pocket Cost").Find("Text").GetComponent<Text>().text = i18n.__("Consume").ToUpper() + "0 " + i18n.__("OfEnergy").ToUpper();

        PocketItem item = GetPocketItemFromPlayer(player);

        if (item != null)
        {
            // The sprite path is built from the raw item name with its On variant, the same path
            // SetGameData uses for the HUD pocket icon.
            attackContent.transform.Find("Pocket Image").Find("Pocket_Image").GetComponent<Image>().overrideSprite = Resources.Load<Sprite>("Items/Artifacts/" + GetPocketItemNameFromPlayer(player) + "/On");
            attackContent.transform.Find("Pocket Life").Find("Text").GetComponent<Text>().text = "+" + item.active.life + " " + i18n.__("OfLife").ToUpper();
            attackContent.transform.Find("Pocket Damage").Find("Text").GetComponent<Text>().text = "+ " + item.active.damage + " " + i18n.__("OfDamage").ToUpper();
            attackContent.transform.Find("Pocket Energy").Find("Text").GetComponent<Text>().text = "+" + item.active.energy + " " + i18n.__("OfEnergy").ToUpper();
            attackContent.transform.Find("Pocket Cost").Find("Text").GetComponent<Text>().text = i18n.__("Consume").ToUpper() + " " + item.active.cost + " " + i18n.__("OfEnergy").ToUpper();
        }

        GameObject content = GameObject.Find("Attack");
        RectTransform rectTransform = content.GetComponent<RectTransform>();
        // This is the on-screen counterpart of the x = 2000 position used by CloseOptions.
        rectTransform.anchoredPosition = new Vector2(200, -40);
        lastAbility = ability;

        // The master card takes the world position of the Card_Position marker, so the layout is
        // set in the scene and not here.
        masterCard.transform.position = GameObject.Find("Card_Position").transform.position;
        if (IsTutorial())
        {
            StartCoroutine(TutorialHelper.Run());
        }
    }

    /// <summary>
    /// Fills the versus overlay with both played cards, both energies and the stone glow of each
    /// side that used its stone. The glow sprite is loaded only when active. Otherwise the image is
    /// just hidden, so an older sprite may stay on it unseen.
    /// </summary>
    void SetVersusData(Ability ability, bool active, int energy, Ability enemyAbility, bool enemyActive, int enemyEnergy)
    {
        Versus.transform.Find("PlayerEnergy").GetComponent<Text>().text = energy.ToString();
        Versus.transform.Find("EnemyEnergy").GetComponent<Text>().text = enemyEnergy.ToString();
        if (active)
        {
            Image img = Versus.transform.Find("PlayerActive").GetComponent<Image>();
            // PlayerPocketName comes from the last SetGameData. During a replay that is still the
            // previous round's item.
            img.overrideSprite = Resources.Load<Sprite>("Items/Artifacts/" + PlayerPocketName + "/Glow");
        }
        GameObject playerActive = Versus.transform.Find("PlayerActive").GetComponent<Image>().gameObject;
        playerActive.SetActive(active);


        if (enemyActive)
        {
            Image img = Versus.transform.Find("EnemyActive").GetComponent<Image>();
            img.overrideSprite = Resources.Load<Sprite>("Items/Artifacts/" + EnemyPocketName + "/Glow");
        }
        GameObject enemyPocketActive = Versus.transform.Find("EnemyActive").GetComponent<Image>().gameObject;
        enemyPocketActive.SetActive(enemyActive);

        Versus.transform.Find("PlayerOneCard_VS").Find("Name Card Body").Find("Name Card").GetComponent<Text>().text = i18n.__(ability.name).ToUpper();
        Versus.transform.Find("PlayerOneCard_VS").Find("Class Body").Find("Class").GetComponent<Text>().text = ClassUtils.GetLocalizedClassName(ability.characterClassId).ToUpper();
        Versus.transform.Find("PlayerOneCard_VS").Find("Image Body").GetComponent<Image>().overrideSprite = Resources.Load<Sprite>("Images/Card/Abilities/" + ability.type);
        Versus.transform.Find("PlayerOneCard_VS").Find("Rarity Body").Find("Image").GetComponent<Image>().overrideSprite = Resources.Load<Sprite>("Images/Card/rarity_" + ability.rarity);
        Versus.transform.Find("PlayerOneCard_VS").Find("Description Body").Find("Description").GetComponent<Text>().text = AbilityUtils.GetDescription(i18n, ability);
        Versus.transform.Find("PlayerOneCard_VS").Find("Damage Body").Find("Damage Number").GetComponent<Text>().text = ability.damage.ToString();
        Versus.transform.Find("PlayerOneCard_VS").Find("Skill Body").Find("Skill Number").GetComponent<Text>().text = "x" + ability.skill.ToString();
        Versus.transform.Find("PlayerOneCard_VS").Find("Cost Body").Find("Cost Number").GetComponent<Text>().text = i18n.__("Cost") + ": " + ability.cost.ToString();

        Versus.transform.Find("PlayerTwoCard_VS").Find("Name Card Body").Find("Name Card").GetComponent<Text>().text = i18n.__(enemyAbility.name).ToUpper();
        Versus.transform.Find("PlayerTwoCard_VS").Find("Class Body").Find("Class").GetComponent<Text>().text = ClassUtils.GetLocalizedClassName(enemyAbility.characterClassId).ToUpper();
        Versus.transform.Find("PlayerTwoCard_VS").Find("Image Body").GetComponent<Image>().overrideSprite = Resources.Load<Sprite>("Images/Card/Abilities/" + enemyAbility.type);
        Versus.transform.Find("PlayerTwoCard_VS").Find("Rarity Body").Find("Image").GetComponent<Image>().overrideSprite = Resources.Load<Sprite>("Images/Card/rarity_" + enemyAbility.rarity);
        Versus.transform.Find("PlayerTwoCard_VS").Find("Description Body").Find("Description").GetComponent<Text>().text = AbilityUtils.GetDescription(i18n, enemyAbility);
        Versus.transform.Find("PlayerTwoCard_VS").Find("Damage Body").Find("Damage Number").GetComponent<Text>().text = enemyAbility.damage.ToString();
        Versus.transform.Find("PlayerTwoCard_VS").Find("Skill Body").Find("Skill Number").GetComponent<Text>().text = "x" + enemyAbility.skill.ToString();
        Versus.transform.Find("PlayerTwoCard_VS").Find("Cost Body").Find("Cost Number").GetComponent<Text>().text = i18n.__("Cost") + ": " + enemyAbility.cost.ToString();
    }


    void ShowBattleAnimation(string abilityId, bool active, int energy, string enemyAbilityId, bool enemyActive, int enemyEnergy, string firstUserPlayedId)
    {
        // The previous highlight is removed first, because the clash replaces it and the redraw
        // after the animation picks a new one.
        if (lastCardPlayed != null)
        {
            Sprite img = Resources.Load<Sprite>("Images/UI/FRAME-NORMAL");
            lastCardPlayed.transform.GetChild(1).GetComponent<Image>().sprite = img;
            lastCardPlayed.transform.Find("Image Body").GetComponent<Image>().color = new Color32(255, 255, 255, 255);
        }

        // cardToAnimate is only read here and is cleared together with lastAbility when the enemy
        // flag is set.
        if (cardToAnimate != null && enemyCardToAnimate)
        {
            cardToAnimate.transform.position = cardToAnimateOriginalPosition;
            cardToAnimate = null;
            lastAbility = null;
        }
        CloseOptions();

        // Both lookups use player and enemyPlayer, which still hold the round before this clash,
        // so the ids played in it are still found there.
        Ability ability = GetAbilityFromPlayer(abilityId, player);
        Ability enemyAbility = GetAbilityFromPlayer(enemyAbilityId, enemyPlayer);

        // The overlay is filled before any effect is applied, so it shows the cards' printed
        // damage and skill.
        SetVersusData(ability, active, energy, enemyAbility, enemyActive, enemyEnergy);
        // This clash's critics are in the new state, already in GameHolder.game; player and
        // enemyPlayer still hold the previous one until SetGameData runs after the animation.
        Dalnolin.Data.Game clash = GameHolder.game;
        // Each side's critic flag is taken by matching userId against the new match's two players,
        // not from the stale snapshots.
        bool playerCritic = (clash.playerOne.userId == player.userId ? clash.playerOne : clash.playerTwo).critic;
        bool enemyCritic = (clash.playerOne.userId == player.userId ? clash.playerTwo : clash.playerOne).critic;
        int playerAppliedLife = 0;
        int playerAppliedDamage = 0;
        int playerAppliedEnergy = 0;

        int enemyAppliedLife = 0;
        int enemyAppliedDamage = 0;
        int enemyAppliedEnergy = 0;

        // If my ability does not cancel effects, the enemy's effect applies. It changes my skill
        // and damage by its enemySkill and enemyDamage, heals the enemy and boosts the enemy
        // card's own damage and skill. My cancelling ability instead marks the enemy card as
        // disabled. These changes are made on the Ability objects themselves, which belong to the
        // snapshot that SetGameData replaces after the animation.
        if (!ability.effect.cancelEffect)
        {
            ability.skill += enemyAbility.effect.enemySkill;
            ability.damage += enemyAbility.effect.enemyDamage;
            enemyAppliedLife += enemyAbility.effect.heal;

            enemyAbility.damage += enemyAbility.effect.damage;
            enemyAbility.skill += enemyAbility.effect.skill;

            Versus.transform.Find("PlayerTwoCard_VS").Find("Disabled").GetComponent<Image>().enabled = false;
        }
        else
        {
            Versus.transform.Find("PlayerTwoCard_VS").Find("Disabled").GetComponent<Image>().enabled = true;
        }

        // The mirror case: unless the enemy cancels, my effect changes the enemy card, heals me
        // and boosts my own card. My critic adds half of my damage, rounded down, after both
        // effects, so a damage of 7 adds floor(3.5) = 3.
        if (!enemyAbility.effect.cancelEffect)
        {
            enemyAbility.skill += ability.effect.enemySkill;
            enemyAbility.damage += ability.effect.enemyDamage;
            playerAppliedLife += ability.effect.heal;

            ability.damage += ability.effect.damage;
            ability.skill += ability.effect.skill;

            if (playerCritic)
            {
                Debug.Log("Player has made a critic");
                enemyAppliedDamage += (int)Math.Floor(ability.damage * 0.5);
            }
            Versus.transform.Find("PlayerOneCard_VS").Find("Disabled").GetComponent<Image>().enabled = false;
        }
        else
        {
            Versus.transform.Find("PlayerOneCard_VS").Find("Disabled").GetComponent<Image>().enabled = true;
        }

        // The enemy's critic counts its damage after my card's effect has changed it.
        if (!ability.effect.cancelEffect && enemyCritic)
        {
            Debug.Log("Enemy player has made a critic");
            playerAppliedDamage += (int)Math.Floor(enemyAbility.damage * 0.5);
        }

        // The winner of the clash is whoever has the larger energy times skill. The winnerType
        // decides which hit effect the loser's animation plays.
        String winnerType;
        String winnerUserId;

        // A zero energy counts as 0.1, so skill still ranks the two cards when energy is zero. For
        // example, 0 energy with skill 4 gives 0.4, which beats 0 energy with skill 3 at 0.3.
        double energyDouble = energy;
        if (energy == 0)
        {
            energyDouble = 0.1;
        }
        double enemyEnergyDouble = enemyEnergy;
        if (enemyEnergy == 0)
        {
            enemyEnergyDouble = 0.1;
        }

        // Skill here already includes the effect changes above. For example, 2 energy at skill 3
        // gives 6 against 3 energy at skill 2, also 6.
        double first = energyDouble * ability.skill;
        double second = enemyEnergyDouble * enemyAbility.skill;

        if (first > second)
        {
            winnerType = ability.type;
            winnerUserId = player.userId;
        }
        else
        {
            winnerType = enemyAbility.type;
            winnerUserId = enemyPlayer.userId;
        }

        // On an exact tie the side that played first wins, so the 6 against 6 case goes to
        // firstUserPlayedId and takes that side's ability type.
        if (first == second)
        {
            winnerUserId = firstUserPlayedId;
            winnerType = firstUserPlayedId == player.userId ? ability.type : enemyAbility.type;
        }

        Animator enemyAnimator = EnemyAnimator.GetComponent<Animator>();
        Animator playerAnimator = PlayerAnimator.GetComponent<Animator>();

        Animator enemyDamageAnimator = EnemyEffect.GetComponent<Animator>();
        Animator playerDamageAnimator = PlayerEffect.GetComponent<Animator>();

        enemyDamageAnimator.runtimeAnimatorController = Resources.Load<RuntimeAnimatorController>("Animations/Effects/Controller");
        playerDamageAnimator.runtimeAnimatorController = Resources.Load<RuntimeAnimatorController>("Animations/Effects/Controller");

        // Runs only after the attacker's animation finishes. Only the Attack call receives it, so
        // it runs once per clash. It redraws from the new match first, so the pocket lookups below
        // see the new snapshot. The applied numbers are then passed to ShowStatsAboveCharacters
        // for display.
        Action actionToTakeAfterAnimation = () =>
        {
            // Update when battle is calculated
            SetGameData(Dalnolin.Utils.GameHolder.game);

            PocketItem playerPocketItem = GetPocketItemFromPlayer(player);
            PocketItem enemyPocketItem = GetPocketItemFromPlayer(enemyPlayer);

            // Passive life and energy are added on every clash. The stone's active life, energy
            // and damage count only when that side won and had its stone on.
            if (playerPocketItem != null)
            {
                playerAppliedLife += playerPocketItem.passive.life;
                playerAppliedEnergy += playerPocketItem.passive.energy;
                if (winnerUserId == player.userId && active)
                {
                    playerAppliedLife += playerPocketItem.active.life;
                    playerAppliedEnergy += playerPocketItem.active.energy;
                    enemyAppliedDamage += playerPocketItem.active.damage;
                }
            }

            // Only the winner's card deals its damage, including any effect changes, to the loser.
            // The losing card's damage adds nothing.
            if (winnerUserId == player.userId)
            {
                enemyAppliedDamage += ability.damage;
            }
            else
            {
                playerAppliedDamage += enemyAbility.damage;
            }

            if (enemyPocketItem != null)
            {
                enemyAppliedLife += enemyPocketItem.passive.life;
                enemyAppliedEnergy += enemyPocketItem.passive.energy;
                if (winnerUserId == enemyPlayer.userId && enemyActive)
                {
                    enemyAppliedLife += enemyPocketItem.active.life;
                    enemyAppliedEnergy += enemyPocketItem.active.energy;
                    playerAppliedDamage += enemyPocketItem.active.damage;
                }
            }

            // The decks hidden by PlayerAnimation come back here. EndGame starts here once a
            // result has been fetched, so the result panel appears after the final clash is
            // replayed.
            StartCoroutine(ShowStatsAboveCharacters(playerAppliedLife, playerAppliedDamage, playerAppliedEnergy, enemyAppliedLife, enemyAppliedDamage, enemyAppliedEnergy));
            EnemyCardDeck.SetActive(true);
            CardDeck.SetActive(true);

            if (GameResult != null && !EndGameCalled)
            {
                // EndGame
                EndGameCalled = true;
                StartCoroutine(EndGame());
            }
        };

        // The winner plays Attack and carries the callback. The loser plays Damage with the hit
        // effect for winnerType on its own effect animator.
        if (winnerUserId == player.userId)
        {
            StartCoroutine(PlayerAnimation(PlayerObject, playerAnimator, "Attack", null, null, actionToTakeAfterAnimation));
            StartCoroutine(PlayerAnimation(EnemyObject, enemyAnimator, "Damage", winnerType, enemyDamageAnimator, null));
        }
        else
        {
            StartCoroutine(PlayerAnimation(PlayerObject, playerAnimator, "Damage", winnerType, playerDamageAnimator));
            StartCoroutine(PlayerAnimation(EnemyObject, enemyAnimator, "Attack", null, null, actionToTakeAfterAnimation));
        }
    }

    /// <summary>
    /// Shows each applied value above the characters only when it is positive, so zero adds no
    /// label. A damage label gets " !!!" when the other side's critic flag is set. By then
    /// SetGameData has run, so those flags belong to the new snapshot. After two seconds all six
    /// labels are cleared.
    /// </summary>
    IEnumerator ShowStatsAboveCharacters(int playerAppliedLife, int playerAppliedDamage, int playerAppliedEnergy, int enemyAppliedLife, int enemyAppliedDamage, int enemyAppliedEnergy)
    {


        if (playerAppliedLife > 0)
        {
            playerHealth.text = "+" + playerAppliedLife;
        }
        if (playerAppliedDamage > 0)
        {
            playerDamage.text = "-" + playerAppliedDamage;
            if (enemyPlayer.critic)
            {
                playerDamage.text = playerDamage.text + " !!!";
            }
        }
        if (playerAppliedEnergy > 0)
        {
            playerEnergy.text = "+" + playerAppliedEnergy;
        }

        if (enemyAppliedLife > 0)
        {
            enemyHealth.text = "+" + enemyAppliedLife;
        }
        if (enemyAppliedDamage > 0)
        {
            enemyDamage.text = "-" + enemyAppliedDamage;
            if (player.critic)
            {
                enemyDamage.text = enemyDamage.text + " !!!";
            }
        }
        if (enemyAppliedEnergy > 0)
        {
            enemyEnergy.text = "+" + enemyAppliedEnergy;
        }

        // The clear runs two seconds after the stats appear. A second clash within that time would
        // have its labels cleared early.
        yield return new WaitForSeconds(2f);
        playerHealth.text = "";
        playerDamage.text = "";
        playerEnergy.text = "";


        enemyHealth.text = "";
        enemyDamage.text = "";
        enemyEnergy.text = "";


    }

    /// <summary>
    /// One side's clash sequence. It shows the blurred versus overlay for three seconds, hides the
    /// decks and zooms the character to 1.5 times its size. It then plays Attack or Damage and the
    /// hit effect, waits, zooms back and runs the callback. Both sides run this in parallel, and
    /// each turns Blur on and off.
    /// </summary>
    IEnumerator PlayerAnimation(GameObject playerObject, Animator characterAnimator, string effect, string abilityType, Animator damageAnimator, Action endCallback = null)
    {
        float scale = 1.5f;
        float waitForVersusTime = 3f;
        float waitForZoomTime = 0.025f;
        float waitForOtherAnimationsTime = 0.7f;
        Blur.SetActive(true);

        RectTransform VersusRT = Versus.GetComponent<RectTransform>();

        // These coordinates put the overlay on screen. After three seconds it is moved to y =
        // 2000, out of view.
        VersusRT.anchoredPosition = new Vector2(-3.8f, -73.1f);
        yield return new WaitForSeconds(waitForVersusTime);

        VersusRT.anchoredPosition = new Vector2(0f, 2000f);
        yield return new WaitForSeconds(0.15f);

        EnemyCardDeck.SetActive(false);
        CardDeck.SetActive(false);
        Vector3 originalScale = playerObject.transform.localScale;
        Vector3 targetScale = new Vector3(playerObject.transform.localScale.x * scale, playerObject.transform.localScale.y * scale, playerObject.transform.localScale.z);
        // Each step, taken about every 0.025 seconds, lerps toward the target by deltaTime × 32,
        // which is about 0.53 of the gap at 60 frames per second. The loop ends when Unity's
        // Vector3 equality, which allows a tiny tolerance, reports the target reached.
        while (true)
        {
            yield return new WaitForSeconds(waitForZoomTime);
            playerObject.transform.localScale = Vector3.Lerp(playerObject.transform.localScale, targetScale, UnityEngine.Time.deltaTime * 32);

            if (playerObject.transform.localScale == targetScale)
            {
                break;
            }
        }

        yield return new WaitForSeconds(0.1f);
        // Damage adds its extra 0.1 seconds before Play and Attack adds it after, so the hit
        // starts about 0.1 seconds after the attack when both zooms end together.
        if (effect == "Damage")
        {
            yield return new WaitForSeconds(0.1f);
        }
        characterAnimator.Play(effect);
        if (effect != "Damage")
        {
            yield return new WaitForSeconds(0.1f);
        }


        yield return new WaitForSeconds(0.1f);
        // Only the losing side gets a damage animator. WATER and ELECTRIC have their own clips,
        // and every other type, including null, plays Cut.
        if (damageAnimator != null)
        {
            switch (abilityType)
            {
                case "WATER":
                    damageAnimator.Play("Water");
                    break;
                case "ELECTRIC":
                    damageAnimator.Play("Electric");
                    break;
                case "CUT":
                default:
                    damageAnimator.Play("Cut");
                    break;
            }

        }

        yield return new WaitForSeconds(waitForOtherAnimationsTime);

        // The zoom back uses the same lerp and stop rule as the zoom in, ending at the scale saved
        // before the zoom.
        while (true)
        {
            yield return new WaitForSeconds(waitForZoomTime);
            playerObject.transform.localScale = Vector3.Lerp(playerObject.transform.localScale, originalScale, UnityEngine.Time.deltaTime * 32);

            if (playerObject.transform.localScale == originalScale)
            {
                break;
            }
        }

        // Blur is turned off by whichever side finishes first. The callback runs only on the side
        // that received it.
        Blur.SetActive(false);
        if (endCallback != null)
        {
            endCallback();
        }
        yield return null;
    }

    /// <summary>
    /// Returns the stats of the first item whose type is POCKET, resolved by name through
    /// PocketItemUtils, or null if there is none. Any later POCKET items are ignored, and every
    /// call scans the item list again.
    /// </summary>
    PocketItem GetPocketItemFromPlayer(Player player)
    {
        foreach (Item item in player.items)
        {
            if (item.type == "POCKET")
            {
                return PocketItemUtils.GetByName(item.name);
            }
        }
        return null;
    }

    /// <summary>
    /// Same scan as GetPocketItemFromPlayer, but it returns the raw item name used to build sprite
    /// paths.
    /// </summary>
    string GetPocketItemNameFromPlayer(Player player)
    {
        foreach (Item item in player.items)
        {
            if (item.type == "POCKET")
            {
                return item.name;
            }
        }
        return null;
    }
    /// <summary>
    /// The ability is looked up in the enemy snapshot from before SetGameData replaces it, so
    /// lastEnemyAbility keeps a reference to that older object.
    /// </summary>
    void EnemyPlayedAbility(string abilityId)
    {
        Ability ability = GetAbilityFromPlayer(abilityId, enemyPlayer);
        lastEnemyAbility = ability;
        SetGameData(GameHolder.game);
    }

    /// <summary>
    /// Linear search by id through the player's abilities. It returns null when no id matches.
    /// </summary>
    Ability GetAbilityFromPlayer(string abilityId, Player player)
    {
        Ability ability = null;
        foreach (Ability abilityUser in player.abilities)
        {
            if (abilityUser.id == abilityId)
            {
                ability = abilityUser;
                break;
            }
        }
        return ability;
    }

    /// <summary>
    /// Once a result exists, every response is ignored. A 200 whose lastTurnTimestamp differs from
    /// the held match is handled in one of three ways. If it is my turn and the round is open, the
    /// opponent just played. If lastAbility is null, a round closed and is replayed. Otherwise my
    /// own play was registered. An unchanged timestamp only resyncs the timer.
    /// </summary>
    void ParseGameResponse(DalnolinHttp dalnolinHttp)
    {
        if (GameResult != null)
        {
            return;
        }
        if (dalnolinHttp.response.StatusCode == 200)
        {
            Dalnolin.Data.Game game = GameUtils.Parse(dalnolinHttp.response.Body);
            // Comparing timestamps keeps an unchanged poll from redrawing the board every 1.5
            // seconds.
            if (GameHolder.game.lastTurnTimestamp != game.lastTurnTimestamp)
            {
                if (IsTutorial())
                {
                    StartCoroutine(TutorialHelper.Run());
                }
                // The opponent opened a round. The match is stored, their card gets the highlight
                // through EnemyPlayedAbility, and the device vibrates.
                if (game.playerIdTurn == player.userId && game.lastAbility != null)
                {
                    GameHolder.game = game;
                    EnemyPlayedAbility(game.lastAbility);
                    Handheld.Vibrate();
                }
                else if (game.lastAbility == null)
                {
                    // Sides are matched against the new match, so the energy.last and active
                    // values passed below come from after the round.
                    Player mePlayer = player.userId == game.playerOne.userId ? game.playerOne : game.playerTwo;
                    Player opponentPlayer = player.userId == game.playerOne.userId ? game.playerTwo : game.playerOne;

                    String lastAbilityIdPlayed;
                    String enemyAbilityIdPlayed;

                    if (GameHolder.game.playerIdTurn == enemyPlayer.userId || GameHolder.game.playerIdTurn == null)
                    {
                        String[] oldAbilities = enemyPlayer.usedAbilities;
                        String[] newAbilities = game.playerOne.userId == enemyPlayer.userId ? game.playerOne.usedAbilities : game.playerTwo.usedAbilities;
                        IEnumerable<string> ids = newAbilities.Except<string>(oldAbilities);
                        enemyAbilityIdPlayed = ids.First();
                        lastAbilityIdPlayed = GameHolder.game.lastAbility;
                    }
                    else
                    {
                        String[] oldAbilities = player.usedAbilities;
                        String[] newAbilities = game.playerOne.userId == player.userId ? game.playerOne.usedAbilities : game.playerTwo.usedAbilities;
                        IEnumerable<string> ids = newAbilities.Except<string>(oldAbilities);
                        lastAbilityIdPlayed = ids.First();
                        enemyAbilityIdPlayed = GameHolder.game.lastAbility;
                    }
                    // Whoever did not hold the turn in the held match played first. It breaks
                    // exact ties in ShowBattleAnimation.
                    string firstUserPlayedId = GameHolder.game.playerIdTurn == player.userId ? opponentPlayer.userId : player.userId;
                    // The new match is stored before the replay so the critic flags are read from
                    // it. player and enemyPlayer stay on the old round until the callback's
                    // SetGameData.
                    GameHolder.game = game;
                    ShowBattleAnimation(lastAbilityIdPlayed, mePlayer.active, mePlayer.energy.last, enemyAbilityIdPlayed, opponentPlayer.active, opponentPlayer.energy.last, firstUserPlayedId);
                }
                else
                {
                    // Only my own play changed the match. It is stored and redrawn without an
                    // animation.
                    GameHolder.game = game;
                    SetGameData(game);
                }
            }
            else
            {
                // The local countdown is corrected only on drift larger than two seconds. With
                // 20.5 seconds local and 17 remaining the diff is 3.5, so it resets to 17. With
                // 18.5 local the diff is 1.5 and the local value is kept.
                float diff = timeLeft - game.remainingTime;
                if (diff > 2 || diff < -2)
                {
                    timeLeft = game.remainingTime;
                }
            }
        }

        // A 403 with exactly this message means the match is over. Any other 403 message is
        // ignored and polling continues.
        if (dalnolinHttp.response.StatusCode == 403)
        {
            JToken HttpResult = JToken.Parse(dalnolinHttp.response.Body);
            if ((string)HttpResult["message"] == "Player does not belong to any game")
            {
                // FetchGameResult
                StartCoroutine(GetResult());
            }
        }
    }

    /// <summary>
    /// Runs once. It takes the first history entry as this match's result and stores it, which
    /// stops polling. An abandoned match goes straight to EndGame. Otherwise the final clash is
    /// rebuilt from the snapshots and the history's energies and stone flags, and
    /// ShowBattleAnimation's callback starts EndGame.
    /// </summary>
    IEnumerator GetResult()
    {
        if (GameEnded)
        {
            yield break;
        }
        GameEnded = true;
        DalnolinHttp dalnolinHttp = new DalnolinHttp(new Http());
        yield return dalnolinHttp.Get(paramaters.ApiUrl + "/games/history");

        // Index 0 of the parsed history is used as the result of the match that just ended.
        MatchHistory result = MatchHistory.initFromJSON(dalnolinHttp.response.Body)[0];
        GameResult = result;

        Dalnolin.Data.Game game = GameHolder.game;

        String[] usedAbilities = player.usedAbilities;
        // Each side's final card is found by comparing all its ability ids with its used ones,
        // leaving the card not yet marked as used.
        String[] newAbilities = player.abilities.Select(x => x.id).ToArray();

        String[] enemyUsedAbilities = enemyPlayer.usedAbilities;
        String[] newEnemyAbilities = enemyPlayer.abilities.Select(x => x.id).ToArray();

        int energyUsed = result.energy;
        int enemyEnergyUsed = result.enemyEnergy;

        if (result.wasAbandoned && !EndGameCalled)
        {
            EndGameCalled = true;
            StartCoroutine(EndGame());
        }
        else
        {
            // If exactly one enemy card is left unused, that is the one played. Otherwise it falls
            // back to the enemy ability seen when they opened the last round.
            String enemyAbilityIdPlayed = lastEnemyAbility.id;
            if (newEnemyAbilities.Except(enemyUsedAbilities).Count() == 1)
            {
                enemyAbilityIdPlayed = newEnemyAbilities.Except(enemyUsedAbilities).First();
            }
            // My card is lastPlayedAbility when DoTurn recorded one, else my single unused card.
            // The first player is the opposite of whoever held the turn in the stored match.
            ShowBattleAnimation(lastPlayedAbility == null ? newAbilities.Except(usedAbilities).First() : lastPlayedAbility.id, result.active, energyUsed, enemyAbilityIdPlayed, result.enemyActive, enemyEnergyUsed, game.playerIdTurn == player.userId ? enemyPlayer.userId : player.userId);
        }

    }

    /// <summary>
    /// Copies the final life and energy from the result into the snapshots so that SetHUD shows the
    /// end state. It then builds the result panel from LosePrefab for every outcome and fills
    /// rewards and labels. Finally it refreshes stored user data.
    /// </summary>
    IEnumerator EndGame()
    {
        // These values are written into the local snapshots only. SetHUD, called below, shows
        // them.
        player.life.current = GameResult.life;
        player.energy.current = GameResult.totalEnergy;

        enemyPlayer.life.current = GameResult.enemyLife;
        enemyPlayer.energy.current = GameResult.totalEnemyEnergy;

        DalnolinHttp dalnolinHttp = new DalnolinHttp(new Http());

        UserStorage userStorage = new UserStorage();

        Vector3 vector = new Vector3(1, 1, 1);

        Countdown.gameObject.SetActive(false);
        Turn.gameObject.SetActive(false);
        Blur.SetActive(true);

        // The prefab is parented to the canvas keeping its world position, then given unit scale
        // and a local position further down.
        GameObject LosePrefabClone = Instantiate(LosePrefab, new Vector2(0f, 0f), Quaternion.identity);
        LosePrefabClone.transform.SetParent(this.Canvas.transform, true);
        LosePrefabClone.transform.localScale = vector;

        // These name lookups must come after Instantiate, since they find the labels and buttons
        // inside the new panel.
        GameObject goldText = GameObject.Find("Gold_Text");
        GameObject expText = GameObject.Find("Exp_Text");
        GameObject dalnolinText = GameObject.Find("Dalnolin_Text");
        GameObject LoseText = GameObject.Find("Lose_Text");
        GameObject ButtonContinue = GameObject.Find("Button_Continue");
        GameObject ButtonPlayAgain = GameObject.Find("Button_Play_Again");
        ButtonContinue.GetComponentInChildren<Text>().text = i18n.__("Continue").ToUpper();
        ButtonPlayAgain.GetComponentInChildren<Text>().text = i18n.__("PlayAgain").ToUpper();

        // In the tutorial only Continue stays usable.
        if (IsTutorial())
        {
            ButtonPlayAgain.GetComponent<Button>().interactable = false;
        }

        UnityEngine.Events.UnityAction goMainMenu = new UnityEngine.Events.UnityAction(() => GoMainMenu());
        UnityEngine.Events.UnityAction goPlayAgain = new UnityEngine.Events.UnityAction(() => GoPlayAgain());
        ButtonContinue.GetComponent<Button>().onClick.AddListener(goMainMenu);
        ButtonPlayAgain.GetComponent<Button>().onClick.AddListener(goPlayAgain);

        goldText.GetComponent<UnityEngine.UI.Text>().text = GameResult.gold.ToString();

        expText.GetComponent<UnityEngine.UI.Text>().text = GameResult.exp.ToString();
        // arkers is divided by 100000000 and shown with eight decimals, so 250000000 shows as
        // 2.50000000.
        double dalnolinTotal = GameResult.arkers / 100000000d;
        dalnolinText.GetComponent<UnityEngine.UI.Text>().text = dalnolinTotal.ToString("F8");
        // WIN hides the lose image and LOSE hides the win image. Any other result string counts as
        // a draw and hides both.
        if (GameResult.result == "WIN")
        {
            LoseText.GetComponent<UnityEngine.UI.Text>().text = i18n.__("Victory").ToUpper();
            LosePrefabClone.transform.Find("ImageLose").gameObject.SetActive(false);
        }
        else if (GameResult.result == "LOSE")
        {
            LoseText.GetComponent<UnityEngine.UI.Text>().text = i18n.__("Defeat").ToUpper();
            LosePrefabClone.transform.Find("ImageWin").gameObject.SetActive(false);
        }
        else
        {
            LoseText.GetComponent<UnityEngine.UI.Text>().text = i18n.__("Draw").ToUpper();
            LosePrefabClone.transform.Find("ImageWin").gameObject.SetActive(false);
            LosePrefabClone.transform.Find("ImageLose").gameObject.SetActive(false);
        }

        // Moved after parenting so that the offset is relative to the canvas.
        LosePrefabClone.transform.localPosition = new Vector2(0f, -70f);

        // Redraws bars and labels with the final values copied in at the top.
        SetHUD();

        // User info and balance are refreshed so other scenes show the new rewards; an error
        // keeps the stored ones.
        yield return dalnolinHttp.Get(paramaters.ApiUrl + "/users");
        if (dalnolinHttp.response.StatusCode == 200)
        {
            userStorage.SaveUserInfo(dalnolinHttp.response.Body);
        }

        yield return dalnolinHttp.Get(paramaters.ApiUrl + "/users/balance");
        if (dalnolinHttp.response.StatusCode == 200)
        {
            userStorage.SaveDalnolinBalance(dalnolinHttp.response.Body);
        }

    }

    /// <summary>
    /// Polls with HTTP GET rather than a socket. It reuses one request object, parses after every
    /// reply, waits 1.5 seconds and stops once GameResult is set.
    /// </summary>
    IEnumerator OpenGameSocket()
    {
        DalnolinHttp dalnolinHttp = new DalnolinHttp(new Http());

        while (GameResult == null)
        {
            // The condition is checked only between polls, so one more response may arrive after
            // GameResult is set. ParseGameResponse then ignores it.
            yield return dalnolinHttp.Get(paramaters.ApiUrl + "/games");

            ParseGameResponse(dalnolinHttp);
            yield return new WaitForSeconds(1.5f);
        }
    }

    /// <summary>
    /// Writes names, levels, life and energy for both sides and reloads each character's animator
    /// controller from its class and skin path.
    /// </summary>
    void SetHUD()
    {

        PlayerName.GetComponent<UnityEngine.UI.Text>().supportRichText = true;
        PlayerName.GetComponent<UnityEngine.UI.Text>().text = "<b>" + player.characterName + " (L." + player.characterExp.level + ")</b> / " + i18n.__(player.characterClass.name);
        PlayerUsername.GetComponent<UnityEngine.UI.Text>().text = player.username;
        PlayerCurrentLife.GetComponent<UnityEngine.UI.Text>().text = player.life.current.ToString();
        PlayerCurrentPower.GetComponent<UnityEngine.UI.Text>().text = player.energy.current.ToString();
        Animator characterAnimator = PlayerAnimator.GetComponent<Animator>();
        characterAnimator.runtimeAnimatorController = Resources.Load<RuntimeAnimatorController>("Animations/" + player.characterClass.name + "/" + player.characterSkin + "/Controller");

        // Fill uses integer percent before dividing, so life 37 of 120 gives 37 × 100 / 120 = 30,
        // which is a fill of 0.30. Bars move in whole-percent steps.
        if (player.life.current == 0)
        {
            PlayerLifeBar.fillAmount = 0;
        }
        else
        {
            PlayerLifeBar.fillAmount = player.life.current * 100 / player.life.initial / 100f;
        }

        if (player.energy.current == 0)
        {
            PlayerPowerBar.fillAmount = 0;
        }
        else
        {
            PlayerPowerBar.fillAmount = player.energy.current * 100 / player.energy.initial / 100f;
        }

        // Without a pocket item the stone checkbox is forced off, so GetTotalEnergy and the turn
        // post never count a stone.
        if (GetPocketItemFromPlayer(player) == null)
        {
            activeCheckbox.SetActive(false);
        }
        EnemyName.GetComponent<UnityEngine.UI.Text>().text = i18n.__(enemyPlayer.characterClass.name) + " / <b>(L." + enemyPlayer.characterExp.level + ") " + enemyPlayer.characterName + "</b>";
        EnemyUsername.GetComponent<UnityEngine.UI.Text>().text = enemyPlayer.username;
        EnemyCurrentLife.GetComponent<UnityEngine.UI.Text>().text = enemyPlayer.life.current.ToString();
        EnemyCurrentPower.GetComponent<UnityEngine.UI.Text>().text = enemyPlayer.energy.current.ToString();
        Animator enemyCharacterAnimator = EnemyAnimator.GetComponent<Animator>();
        enemyCharacterAnimator.runtimeAnimatorController = Resources.Load<RuntimeAnimatorController>("Animations/" + enemyPlayer.characterClass.name + "/" + enemyPlayer.characterSkin + "/Controller");
        Transform characterRotation = EnemyObject.transform;
        // The enemy is mirrored on x on every redraw so that it faces the local character.
        characterRotation.localScale = new Vector3(-1, 1, 1);

        if (enemyPlayer.life.current == 0)
        {
            EnemyLifeBar.fillAmount = 0;
        }
        else
        {
            EnemyLifeBar.fillAmount = enemyPlayer.life.current * 100 / enemyPlayer.life.initial / 100f;
        }

        if (enemyPlayer.energy.current == 0)
        {
            EnemyPowerBar.fillAmount = 0;
        }
        else
        {
            EnemyPowerBar.fillAmount = enemyPlayer.energy.current * 100 / enemyPlayer.energy.initial / 100f;
        }
    }

    /// <summary>
    /// Central redraw. It stores the match and picks the local side by user id. It then resets
    /// timer, turn label, indicators and turn button, draws the HUD and pocket icons, fills four
    /// cards per side and highlights the card in the open round. This needs at least four abilities
    /// per player.
    /// </summary>
    void SetGameData(Dalnolin.Data.Game game)
    {
        GameHolder.game = game;

        // Whichever player does not match the stored user id becomes the enemy.
        if (game.playerOne.userId == user.id)
        {
            player = game.playerOne;
            enemyPlayer = game.playerTwo;
        }
        else
        {
            enemyPlayer = game.playerOne;
            player = game.playerTwo;
        }

        // Every redraw resets the countdown from the server, which also ends a running TIMEOUT
        // display.
        timeLeft = game.remainingTime;

        if (game.playerIdTurn == player.userId)
        {
            Turn.text = i18n.__("YourTurn").ToUpper();
            PlayerOneTurnIndicator.SetActive(true);
            PlayerTwoTurnIndicator.SetActive(false);
        }
        else
        {
            Turn.text = i18n.__("WaitYourTurn").ToUpper();
            PlayerOneTurnIndicator.SetActive(false);
            PlayerTwoTurnIndicator.SetActive(true);
        }

        // GameHolder.game was set at the top of this method, so this reads the match just passed
        // in.
        buttonDoTurn.GetComponent<Button>().interactable = Dalnolin.Utils.GameHolder.game.playerIdTurn == player.userId;

        SetHUD();

        // Only the first POCKET item sets the name and icon. With none, the previous name and
        // sprite stay.
        foreach (Item item in player.items)
        {
            if (item.type == "POCKET")
            {
                PlayerPocketName = item.name;
                PlayerPocket.GetComponent<UnityEngine.UI.Image>().sprite = Resources.Load<Sprite>("Items/Artifacts/" + PlayerPocketName + "/On");
                break;
            }
        }

        Sprite card1Sprite = Resources.Load<Sprite>("Images/Card/Abilities/" + player.abilities[0].type);

        Card1.transform.GetChild(0).transform.GetChild(0).GetComponent<UnityEngine.UI.Image>().sprite = card1Sprite;
        Card1.transform.GetChild(2).transform.GetChild(0).GetComponent<UnityEngine.UI.Text>().text = player.abilities[0].damage.ToString();
        Card1.transform.GetChild(3).transform.GetChild(0).GetComponent<UnityEngine.UI.Text>().text = "x" + player.abilities[0].skill.ToString();

        // Listeners are cleared before adding so that redraws don't stack handlers. The lambda
        // reads the player field at click time, so it always shows the latest snapshot's ability.
        Card1.GetComponent<Button>().onClick.RemoveAllListeners();
        Card1.GetComponent<Button>().onClick.AddListener(() =>
        {
            ShowCardInfo(player.abilities[0]);
        });

        // A used ability is greyed unless it is the match's lastAbility, the card still in play in
        // the open round. Greying is only applied here, never undone.
        if (player.usedAbilities.Contains(player.abilities[0].id))
        {
            if (game.lastAbility == null || game.lastAbility != player.abilities[0].id)
            {
                Card1.transform.GetChild(0).GetChild(0).GetComponent<UnityEngine.UI.Image>().color = Color.grey;
                Card1.transform.GetChild(1).GetComponent<UnityEngine.UI.Image>().color = Color.grey;
            }
        }

        Sprite card2Sprite = Resources.Load<Sprite>("Images/Card/Abilities/" + player.abilities[1].type);

        Card2.transform.GetChild(0).transform.GetChild(0).GetComponent<UnityEngine.UI.Image>().sprite = card2Sprite;
        Card2.transform.GetChild(2).transform.GetChild(0).GetComponent<UnityEngine.UI.Text>().text = player.abilities[1].damage.ToString();
        Card2.transform.GetChild(3).transform.GetChild(0).GetComponent<UnityEngine.UI.Text>().text = "x" + player.abilities[1].skill.ToString();

        Card2.GetComponent<Button>().onClick.RemoveAllListeners();
        Card2.GetComponent<Button>().onClick.AddListener(() =>
        {
            ShowCardInfo(player.abilities[1]);
        });

        if (player.usedAbilities.Contains(player.abilities[1].id))
        {
            if (game.lastAbility == null || game.lastAbility != player.abilities[1].id)
            {
                Card2.transform.GetChild(0).GetChild(0).GetComponent<UnityEngine.UI.Image>().color = Color.grey;
                Card2.transform.GetChild(1).GetComponent<UnityEngine.UI.Image>().color = Color.grey;
            }
        }

        Sprite card3Sprite = Resources.Load<Sprite>("Images/Card/Abilities/" + player.abilities[2].type);

        Card3.transform.GetChild(0).transform.GetChild(0).GetComponent<UnityEngine.UI.Image>().sprite = card3Sprite;
        Card3.transform.GetChild(2).transform.GetChild(0).GetComponent<UnityEngine.UI.Text>().text = player.abilities[2].damage.ToString();
        Card3.transform.GetChild(3).transform.GetChild(0).GetComponent<UnityEngine.UI.Text>().text = "x" + player.abilities[2].skill.ToString();

        Card3.GetComponent<Button>().onClick.RemoveAllListeners();
        Card3.GetComponent<Button>().onClick.AddListener(() =>
        {
            ShowCardInfo(player.abilities[2]);
        });

        if (player.usedAbilities.Contains(player.abilities[2].id))
        {
            if (game.lastAbility == null || game.lastAbility != player.abilities[2].id)
            {
                Card3.transform.GetChild(0).GetChild(0).GetComponent<UnityEngine.UI.Image>().color = Color.grey;
                Card3.transform.GetChild(1).GetComponent<UnityEngine.UI.Image>().color = Color.grey;
            }
        }

        Sprite card4Sprite = Resources.Load<Sprite>("Images/Card/Abilities/" + player.abilities[3].type);

        Card4.transform.GetChild(0).transform.GetChild(0).GetComponent<UnityEngine.UI.Image>().sprite = card4Sprite;
        Card4.transform.GetChild(2).transform.GetChild(0).GetComponent<UnityEngine.UI.Text>().text = player.abilities[3].damage.ToString();
        Card4.transform.GetChild(3).transform.GetChild(0).GetComponent<UnityEngine.UI.Text>().text = "x" + player.abilities[3].skill.ToString();

        Card4.GetComponent<Button>().onClick.RemoveAllListeners();
        Card4.GetComponent<Button>().onClick.AddListener(() =>
        {
            ShowCardInfo(player.abilities[3]);
        });

        if (player.usedAbilities.Contains(player.abilities[3].id))
        {
            if (game.lastAbility == null || game.lastAbility != player.abilities[3].id)
            {
                Card4.transform.GetChild(0).GetChild(0).GetComponent<UnityEngine.UI.Image>().color = Color.grey;
                Card4.transform.GetChild(1).GetComponent<UnityEngine.UI.Image>().color = Color.grey;
            }
        }

        // Enemy player
        foreach (Item item in enemyPlayer.items)
        {
            if (item.type == "POCKET")
            {
                EnemyPocketName = item.name;
                EnemyPocket.GetComponent<UnityEngine.UI.Image>().sprite = Resources.Load<Sprite>("Items/Artifacts/" + EnemyPocketName + "/On");
                break;
            }
        }

        Sprite Ecard1Sprite = Resources.Load<Sprite>("Images/Card/Abilities/" + enemyPlayer.abilities[0].type);

        EnemyCard1.transform.GetChild(0).transform.GetChild(0).GetComponent<UnityEngine.UI.Image>().sprite = Ecard1Sprite;
        EnemyCard1.transform.GetChild(2).transform.GetChild(0).GetComponent<UnityEngine.UI.Text>().text = enemyPlayer.abilities[0].damage.ToString();
        EnemyCard1.transform.GetChild(3).transform.GetChild(0).GetComponent<UnityEngine.UI.Text>().text = "x" + enemyPlayer.abilities[0].skill.ToString();

        EnemyCard1.GetComponent<Button>().onClick.RemoveAllListeners();
        EnemyCard1.GetComponent<Button>().onClick.AddListener(() =>
        {
            ShowEnemyCardInfo(enemyPlayer.abilities[0]);
        });

        if (enemyPlayer.usedAbilities.Contains(enemyPlayer.abilities[0].id))
        {
            if (game.lastAbility == null || game.lastAbility != enemyPlayer.abilities[0].id)
            {
                EnemyCard1.transform.GetChild(0).GetChild(0).GetComponent<UnityEngine.UI.Image>().color = Color.grey;
                EnemyCard1.transform.GetChild(1).GetComponent<UnityEngine.UI.Image>().color = Color.grey;
            }
        }

        Sprite Ecard2Sprite = Resources.Load<Sprite>("Images/Card/Abilities/" + enemyPlayer.abilities[1].type);

        EnemyCard2.transform.GetChild(0).transform.GetChild(0).GetComponent<UnityEngine.UI.Image>().sprite = Ecard2Sprite;
        EnemyCard2.transform.GetChild(2).transform.GetChild(0).GetComponent<UnityEngine.UI.Text>().text = enemyPlayer.abilities[1].damage.ToString();
        EnemyCard2.transform.GetChild(3).transform.GetChild(0).GetComponent<UnityEngine.UI.Text>().text = "x" + enemyPlayer.abilities[1].skill.ToString();

        EnemyCard2.GetComponent<Button>().onClick.RemoveAllListeners();
        EnemyCard2.GetComponent<Button>().onClick.AddListener(() =>
        {
            ShowEnemyCardInfo(enemyPlayer.abilities[1]);
        });

        if (enemyPlayer.usedAbilities.Contains(enemyPlayer.abilities[1].id))
        {
            if (game.lastAbility == null || game.lastAbility != enemyPlayer.abilities[1].id)
            {
                EnemyCard2.transform.GetChild(0).GetChild(0).GetComponent<UnityEngine.UI.Image>().color = Color.grey;
                EnemyCard2.transform.GetChild(1).GetComponent<UnityEngine.UI.Image>().color = Color.grey;
            }
        }

        Sprite Ecard3Sprite = Resources.Load<Sprite>("Images/Card/Abilities/" + enemyPlayer.abilities[2].type);

        EnemyCard3.transform.GetChild(0).transform.GetChild(0).GetComponent<UnityEngine.UI.Image>().sprite = Ecard3Sprite;
        EnemyCard3.transform.GetChild(2).transform.GetChild(0).GetComponent<UnityEngine.UI.Text>().text = enemyPlayer.abilities[2].damage.ToString();
        EnemyCard3.transform.GetChild(3).transform.GetChild(0).GetComponent<UnityEngine.UI.Text>().text = "x" + enemyPlayer.abilities[2].skill.ToString();

        EnemyCard3.GetComponent<Button>().onClick.RemoveAllListeners();
        EnemyCard3.GetComponent<Button>().onClick.AddListener(() =>
        {
            ShowEnemyCardInfo(enemyPlayer.abilities[2]);
        });

        if (enemyPlayer.usedAbilities.Contains(enemyPlayer.abilities[2].id))
        {
            if (game.lastAbility == null || game.lastAbility != enemyPlayer.abilities[2].id)
            {
                EnemyCard3.transform.GetChild(0).GetChild(0).GetComponent<UnityEngine.UI.Image>().color = Color.grey;
                EnemyCard3.transform.GetChild(1).GetComponent<UnityEngine.UI.Image>().color = Color.grey;
            }
        }

        Sprite Ecard4Sprite = Resources.Load<Sprite>("Images/Card/Abilities/" + enemyPlayer.abilities[3].type);

        EnemyCard4.transform.GetChild(0).transform.GetChild(0).GetComponent<UnityEngine.UI.Image>().sprite = Ecard4Sprite;
        EnemyCard4.transform.GetChild(2).transform.GetChild(0).GetComponent<UnityEngine.UI.Text>().text = enemyPlayer.abilities[3].damage.ToString();
        EnemyCard4.transform.GetChild(3).transform.GetChild(0).GetComponent<UnityEngine.UI.Text>().text = "x" + enemyPlayer.abilities[3].skill.ToString();

        EnemyCard4.GetComponent<Button>().onClick.RemoveAllListeners();
        EnemyCard4.GetComponent<Button>().onClick.AddListener(() =>
        {
            ShowEnemyCardInfo(enemyPlayer.abilities[3]);
        });

        if (enemyPlayer.usedAbilities.Contains(enemyPlayer.abilities[3].id))
        {
            if (game.lastAbility == null || game.lastAbility != enemyPlayer.abilities[3].id)
            {
                EnemyCard4.transform.GetChild(0).GetChild(0).GetComponent<UnityEngine.UI.Image>().color = Color.grey;
                EnemyCard4.transform.GetChild(1).GetComponent<UnityEngine.UI.Image>().color = Color.grey;
            }
        }

        // If it is my turn while a round is open, the enemy played the open card, so it is looked
        // up among the enemy cards. The block below handles the reverse. The old highlight is
        // reset before choosing.
        if (game.lastAbility != null && game.playerIdTurn == player.userId)
        {
            if (lastCardPlayed != null)
            {
                Sprite img = Resources.Load<Sprite>("Images/UI/FRAME-NORMAL");
                lastCardPlayed.transform.GetChild(1).GetComponent<UnityEngine.UI.Image>().sprite = img;
                lastCardPlayed.transform.Find("Image Body").GetComponent<Image>().color = new Color32(255, 255, 255, 255);
            }

            if (enemyPlayer.abilities[0].id == game.lastAbility)
            {
                lastCardPlayed = EnemyCard1;
            }

            if (enemyPlayer.abilities[1].id == game.lastAbility)
            {
                lastCardPlayed = EnemyCard2;
            }

            if (enemyPlayer.abilities[2].id == game.lastAbility)
            {
                lastCardPlayed = EnemyCard3;
            }

            if (enemyPlayer.abilities[3].id == game.lastAbility)
            {
                lastCardPlayed = EnemyCard4;
            }

        }

        // The enemy's turn with an open round means my card opened it, so the highlight goes to
        // one of my four cards.
        if (game.lastAbility != null && game.playerIdTurn == enemyPlayer.userId)
        {
            if (lastCardPlayed != null)
            {
                Sprite img = Resources.Load<Sprite>("Images/UI/FRAME-NORMAL");
                lastCardPlayed.transform.GetChild(1).GetComponent<UnityEngine.UI.Image>().sprite = img;
                lastCardPlayed.transform.Find("Image Body").GetComponent<Image>().color = new Color32(255, 255, 255, 255);
            }

            if (player.abilities[0].id == game.lastAbility)
            {
                lastCardPlayed = Card1;
            }

            if (player.abilities[1].id == game.lastAbility)
            {
                lastCardPlayed = Card2;
            }

            if (player.abilities[2].id == game.lastAbility)
            {
                lastCardPlayed = Card3;
            }

            if (player.abilities[3].id == game.lastAbility)
            {
                lastCardPlayed = Card4;
            }

        }

        // Mark last ability used with play frame
        if (game.lastAbility != null)
        {
            // Get id of image with frame active
            Sprite img = Resources.Load<Sprite>("Images/UI/FRAME-ACTIVE");
            // This depends on one of the blocks above having set lastCardPlayed to a card
            // that matches lastAbility.
            lastCardPlayed.transform.GetChild(1).GetComponent<UnityEngine.UI.Image>().sprite = img;

            lastCardPlayed.transform.Find("Image Body").GetComponent<Image>().color = new Color32(64, 178, 145, 255);
        }

        // Runs last so the slider label uses the current energy and stone state of the new
        // snapshot.
        SetEnergyData();
    }

    /// <summary>
    /// Available energy for the turn: current energy, minus the stone's active cost when the stone
    /// is on. Current 10 with cost 4 gives 6.
    /// </summary>
    int GetTotalEnergy()
    {
        if (GetPocketItemFromPlayer(player) == null)
        {
            return player.energy.current;
        }
        return activeCheckbox.activeSelf ? player.energy.current - GetPocketItemFromPlayer(player).active.cost : player.energy.current;
    }

    /// <summary>
    /// Mathf.RoundToInt rounds halves to the even number, so a total of 5 at 0.5 sends 2, and a
    /// total of 7 at 0.5 sends 4.
    /// </summary>
    int GetCurrentEnergy(int totalEnergy)
    {
        return Mathf.RoundToInt(totalEnergy * energySlider.value);
    }

    /// <summary>
    /// Rebuilds the slider label handler around the total computed now. It must run after any
    /// change to energy or the stone flag, or the label keeps showing the old total. Removing
    /// listeners first leaves exactly one handler.
    /// </summary>
    void SetEnergyData()
    {
        energySlider.onValueChanged.RemoveAllListeners();
        int totalEnergy = GetTotalEnergy();
        energySlider.onValueChanged.AddListener((value) =>
        {
            int currentEnergy = Mathf.RoundToInt(totalEnergy * value);
            GameObject.Find("Energy_Text_Slider").GetComponent<Text>().text = i18n.__("Energy").ToUpper() + ": " + currentEnergy + "/" + totalEnergy;
        });

        // The label is also set immediately, because moving no slider would otherwise leave the
        // old text.
        GameObject.Find("Energy_Text_Slider").GetComponent<Text>().text = i18n.__("Energy").ToUpper() + ": " + GetCurrentEnergy(totalEnergy) + "/" + totalEnergy;
    }

    /// <summary>
    /// Fills both pocket stat panels from each side's first POCKET item. It runs only from Start,
    /// so later redraws don't refresh these texts. Cost is shown without a sign, unlike the other
    /// stats.
    /// </summary>
    void SetPocketData()
    {
        PocketItem item = GetPocketItemFromPlayer(player);
        PocketItem enemyItem = GetPocketItemFromPlayer(enemyPlayer);

        if (item != null)
        {
            pocketHealthActive.text = "+" + item.active.life.ToString();
            pocketEnergyActive.text = "+" + item.active.energy.ToString();
            pocketDamageActive.text = "+" + item.active.damage.ToString();
            pocketCostActive.text = item.active.cost.ToString();

            pocketHealthPassive.text = "+" + item.passive.life.ToString();
            pocketEnergyPassive.text = "+" + item.passive.energy.ToString();
            pocketDamagePassive.text = "+" + item.passive.damage.ToString();
        }

        if (enemyItem != null)
        {
            enemyPocketHealthActive.text = "+" + enemyItem.active.life.ToString();
            enemyPocketEnergyActive.text = "+" + enemyItem.active.energy.ToString();
            enemyPocketDamageActive.text = "+" + enemyItem.active.damage.ToString();
            enemyPocketCostActive.text = enemyItem.active.cost.ToString();

            enemyPocketHealthPassive.text = "+" + enemyItem.passive.life.ToString();
            enemyPocketEnergyPassive.text = "+" + enemyItem.passive.energy.ToString();
            enemyPocketDamagePassive.text = "+" + enemyItem.passive.damage.ToString();
        }
    }


    /// <summary>
    /// Wired to the result panel's Continue button by EndGame.
    /// </summary>
    public void GoMainMenu()
    {
        SceneManager.LoadScene("MainMenu");
    }


    /// <summary>
    /// Clears the static Matching.gameData before loading the FindingMatch scene.
    /// </summary>
    public void GoPlayAgain()
    {
        Matching.gameData = null;
        SceneManager.LoadScene("FindingMatch");
    }


    // Aqui se determinan los estados posibles de cada biome
    // NOTA: Esta parte no mas se hace al principio del juego cuando el jugador selecciona cosas

    void SetBiome()
    {
        // With one biome and two weather states, the biome pick is always Mountains. Weather is
        // clear or lightRain, since the integer Random.Range excludes its upper bound.
        Biomes.Add("Mountains", new string[]
            {
                    "clear",
                    "lightRain",

            });
        // ElementAt walks the dictionary keys to the random index.
        string biome = Biomes.Keys.ElementAt(UnityEngine.Random.Range(0, Biomes.Keys.Count));
        string weather = Biomes[biome][UnityEngine.Random.Range(0, Biomes[biome].Length)];
        Background.sprite = Resources.Load<Sprite>("Backgrounds/" + biome);

        // Que hacer con cada uno de los posibles estados
        switch (weather)
        {
            // Each rain state gets a random intensity in its float range. clear falls through to
            // default and leaves the rain script as set in the scene.
            case "lightRain":
                RainScript.RainIntensity = UnityEngine.Random.Range(0.01f, 0.1f);
                RainScript.EnableWind = false;
                break;
            case "rain":
                RainScript.RainIntensity = UnityEngine.Random.Range(0.3f, 0.5f);
                RainScript.EnableWind = false;
                break;
            case "heavyRain":
                RainScript.RainIntensity = UnityEngine.Random.Range(0.7f, 1.0f);
                RainScript.EnableWind = true;
                break;
            default:
                break;
        }

    }

    /// <summary>
    /// Reads the static match type on every call, so tutorial behaviour follows Matching.type, not
    /// a value saved at Start.
    /// </summary>
    private bool IsTutorial()
    {
        return Matching.type == Matching.Type.TUTORIAL;
    }

    /// <summary>
    /// Hides the surrender confirmation without sending anything.
    /// </summary>
    public void ButtonCloseConfirmPopUp()
    {
        Confirm_PopUp.SetActive(false);
    }

    /// <summary>
    /// Shows the confirmation and replaces the confirm button's listeners, so one click starts one
    /// surrender request however often the popup is opened. The message and button texts are
    /// localized again each time.
    /// </summary>
    public void OpenConfirmSurrenderPopUp()
    {
        Confirm_PopUp.SetActive(true);
        UnityEngine.Events.UnityAction surrender = new UnityEngine.Events.UnityAction(() => StartCoroutine(CallSurrender()));

        Confirm_PopUp.transform.Find("Confirm_Popup").Find("Button_Confirm").GetComponent<Button>().onClick.RemoveAllListeners();

        Confirm_PopUp.transform.Find("Confirm_Popup").Find("Button_Confirm").GetComponent<Button>().onClick.AddListener(surrender);

        Confirm_PopUp.transform.Find("Confirm_Popup").Find("Message").GetComponent<Text>().text = i18n.__("SureSurrender");

        Confirm_PopUp.transform.Find("Confirm_Popup").Find("Button_Confirm").Find("Button_Confirm_Text").GetComponent<Text>().text = i18n.__("Accept").ToUpper();
        Confirm_PopUp.transform.Find("Confirm_Popup").Find("Button_Cancel").Find("Button_Cancel_Text").GetComponent<Text>().text = i18n.__("Cancel").ToUpper();

    }

    /// <summary>
    /// Posts an empty JSON object to the surrender endpoint using its own Params. It doesn't read
    /// the status or change match state, which keeps changing only through polling.
    /// </summary>
    public IEnumerator CallSurrender()
    {
        DalnolinHttp dalnolinHttp = new DalnolinHttp(new Http());
        Params paramaters = new Params();
        var data = new Dictionary<string, string>();

        yield return dalnolinHttp.Post(paramaters.ApiUrl + "/games/surrender", Http.DictionaryToJson(data));

        // The popup closes whatever status the surrender request returned.
        Confirm_PopUp.SetActive(false);
    }
}
