/*
 * Drives a screen where the player picks abilities for one hero from those the user owns, under an
 * eight-slot limit and a total cost cap of 120. LoadData reads the stored user, finds the hero
 * shown, copies its abilities into equippedAbilities and counts owned copies and copies held by
 * other heroes. GetAbilities and GetEquippedAbilities then rebuild the owned grid and the
 * eight-slot equipped grid from that shared state. Clicking a tile calls ShowDetails, which fills
 * the detail card and rebinds the equip and sell buttons to that ability. Equip changes stay local
 * until exactly eight are equipped, when the loadout is sent to the server; leaving or switching
 * hero is refused until then. Selling and changing the default hero run as coroutines that call
 * the API and then store a fresh copy of the user.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Dalnolin.Data;
using Dalnolin.Http;
using Dalnolin.Utils;
using System.Linq;
using System;
using Dalnolin.Params;
using Newtonsoft.Json.Linq;

/// <summary>
/// Attached to the abilities scene; Start loads the data, and the UI buttons call the public
/// methods.
/// </summary>
public class Abilities : MonoBehaviour
{
    /// <summary>
    /// Tile prefab used for the owned grid, the equipped grid and the blank padding slots.
    /// </summary>
    public GameObject PanelItem;
    public GameObject AbilityCard;
    public GameObject grid;
    public GameObject equippedGrid;
    public Button abilityEquipButton;
    public Button abilitySellButton;
    public Text totalCostText;
    /// <summary>
    /// The shown hero's loadout as edited on this screen; it is a separate list from
    /// character.abilities, so adding or removing entries here does not change that hero's stored
    /// list.
    /// </summary>
    List<Ability> equippedAbilities = new List<Ability>();
    /// <summary>
    /// Abilities already handled during one GetAbilities pass; it collapses repeated owned entries
    /// into one tile.
    /// </summary>
    List<Ability> listedAbilities = new List<Ability>();
    private User user;
    private UserStorage userStorage;
    private Mgl.I18n i18n;
    private Character character;
    /// <summary>
    /// Owned copies per ability, keyed by the dictionary's equality on Ability, so entries that
    /// compare equal share one count.
    /// </summary>
    private Dictionary<Ability, int> abilityCount = new Dictionary<Ability, int>();
    /// <summary>
    /// For each owned ability, how many copies are held by heroes other than the shown one.
    /// </summary>
    private Dictionary<Ability, int> otherCharAbilities = new Dictionary<Ability, int>();
    /// <summary>
    /// Tick image of the class filter; its active state is the filter switch read by GetAbilities.
    /// </summary>
    private GameObject activeCheckbox;
    /// <summary>
    /// One-shot flag: when false, the next tile click or first-tile auto-show only resets it to
    /// true instead of opening the details, so a redraw after equipping keeps the current card.
    /// </summary>
    private bool LoadDetails = true;
    /// <summary>
    /// Upper bound on the summed cost of equipped abilities, checked before each equip.
    /// </summary>
    private int maxCost = 120;

    /// <summary>
    /// Also run again at the end of CallSell, which rebuilds the whole screen from the freshly
    /// stored user.
    /// </summary>
    public void Start()
    {
        i18n = Mgl.I18n.Instance;
        userStorage = new UserStorage();
        LoadData();
    }

    /// <summary>
    /// Rebuilds all screen state for the hero chosen in CharacterIDHolder.id, falling back to the
    /// user's default hero when that is null.
    /// </summary>
    private void LoadData()
    {
        user = userStorage.RetrieveUserInfo();
        // Read before ShowUserData runs, because ShowUserData overwrites CharacterIDHolder.id with
        // the user's default hero id.
        string characterId = CharacterIDHolder.id;
        ShowUserData(userStorage.RetrieveUserInfo());

        if(characterId == null) {
            characterId = user.characterId;
        }
        // Picks the hero whose id matches; the loop stops at the first match.
        foreach (Character c in user.characters) {
            if(c.id == characterId) {
                character = c;
                break;
            }
        }
        equippedAbilities = new List<Ability>();
        foreach (Ability a in character.abilities) {
            equippedAbilities.Add(a);
        }

        // Counts are rebuilt from user.abilities on each load; if the user owns three entries of
        // one ability, its count is 3.
        abilityCount = new Dictionary<Ability, int>();
        foreach (Ability a in user.abilities)
        {
            if (abilityCount.ContainsKey(a))
            {
                abilityCount[a]++;
            }
            else
            {
                abilityCount[a] = 1;
            }

            if (otherCharAbilities.ContainsKey(a))
            {
                otherCharAbilities[a] = 0;
            }
            // Every owned ability gets its entry rewritten here, so values from a previous hero do
            // not carry over for it.
            otherCharAbilities[a] = CountInOtherCharacters(a);
        }

        // Needs an active object named CheckboxActive with a tick image as child 0 and a label as
        // child 1.
        GameObject checkbox = GameObject.Find("CheckboxActive");
        activeCheckbox = checkbox.transform.GetChild(0).GetComponent<Image>().gameObject;
        checkbox.transform.GetChild(1).GetComponent<Text>().text = i18n.__("Only for") + " " + GetClassName(character.classId);
        // Listeners are cleared first because LoadData runs again on each hero switch and would
        // otherwise stack one toggle per load.
        checkbox.GetComponent<Button>().onClick.RemoveAllListeners();
        checkbox.GetComponent<Button>().onClick.AddListener(
            ()=>
            {
                activeCheckbox.SetActive(!activeCheckbox.activeSelf);
                GetAbilities();
                GetEquippedAbilities();
            }
        );
        int oldTiles = grid.transform.childCount;
        GetAbilities();
        GetEquippedAbilities();
        // Clicks the first new tile so the detail card and equip button are bound to an ability when
        // the screen opens. The old tiles stay children until the end of the frame, so the new ones
        // start after them; an empty filtered grid has no tile to click.
        if (grid.transform.childCount > oldTiles)
        {
            grid.transform.GetChild(oldTiles).GetComponent<Button>().onClick.Invoke();
        }
    }

    /// <summary>
    /// Counts, over every hero except the shown one, the equipped entries with the same id. With
    /// the ability on two other heroes and on the shown one, it returns 2.
    /// </summary>
    private int CountInOtherCharacters(Ability ability) {
        int amount = 0;
        foreach(Character c in user.characters) {
            // Copies on every hero other than the one shown count as taken.
            if (character.id != c.id) {
                foreach(Ability a in c.abilities) {
                    if(a.id == ability.id) {
                        amount++;
                    }
                }
            }
        }
        return amount;
    }

    /// <summary>
    /// Row that holds the hero tiles built by ShowUserData; the three prefabs below are its tile
    /// kinds.
    /// </summary>
    [SerializeField]
    public GridLayoutGroup Grid;
    public GameObject SelectedHero;
    public GameObject MyHero;
    public GameObject AddHero;

    /// <summary>
    /// Rebuilds the owned grid: one tile per distinct owned ability, greyed when it cannot be
    /// equipped now, with a badge for free copies when more than one is owned.
    /// </summary>
    public void GetAbilities()
    {
        bool firstDetail = true;
        // Reapplied after each SetParent so a tile keeps unit scale under the grid.
        Vector3 objectScale = new Vector3(1f, 1f, 1f);

        foreach (Transform child in grid.transform)
        {
            // Destroy takes effect at the end of the frame, so the old tiles are still children
            // while the new ones are added.
            Destroy(child.gameObject);
        }

        listedAbilities = new List<Ability>();
        foreach (Ability ability in user.abilities)
        {
            // A repeated entry is skipped; the listing check comes before the class filter, so
            // filtered abilities are still marked as handled.
            if (listedAbilities.Contains(ability))
            {
                continue;
            }
            listedAbilities.Add(ability);
            // With the filter on, abilities bound to another class are hidden; class-free
            // abilities with a null class id always stay.
            if(activeCheckbox.activeSelf && ability.characterClassId != null && ability.characterClassId != character.classId)
            {
                continue;   
            }
            GameObject icon = Instantiate(PanelItem, transform.position, Quaternion.identity);
            UnityEngine.Events.UnityAction onClickAction = () =>
            {
                if(LoadDetails) {
                    ShowDetails(ability);
                }
                else {
                    LoadDetails = true;
                }
            };
            // The first shown tile fills the detail card unless LoadDetails is false, in which
            // case the flag is only reset.
            if (firstDetail)
            {
                firstDetail = false;
                if(LoadDetails) {
                    ShowDetails(ability);
                }
                else {
                    LoadDetails = true;
                }
            }
            icon.GetComponent<Button>().onClick.AddListener(onClickAction);

            Sprite sprite = Resources.Load<Sprite>("Images/Card/Abilities/" + ability.type);

            int currentCharacterAmount = 0;
            // Copies left for this hero: owned copies minus copies held by other heroes. With 3
            // owned and 2 held elsewhere, 1 is left; zero greys the tile. currentCharacterAmount is
            // still 0 here, so it does not affect this test.
            bool tooLittle = (abilityCount[ability] - (otherCharAbilities[ability] + currentCharacterAmount)) == 0;
            // A tile is also greyed when the hero's level is below the ability's required level or
            // the ability belongs to another class.
            bool noLevel = ability.requiredLevel > character.exp.level;
            bool differentClass = ability.characterClassId != null && ability.characterClassId != character.classId;
            if(equippedAbilities.Contains(ability) || tooLittle || noLevel || differentClass) {
                icon.GetComponent<Image>().color = Color.grey;
                icon.transform.Find("Image").GetComponent<Image>().color = Color.grey;
                icon.transform.Find("Damage").GetComponent<Image>().color = Color.grey;
                icon.transform.Find("Damage").Find("Number").GetComponent<Text>().color = Color.grey;
                icon.transform.Find("Skill").GetComponent<Image>().color = Color.grey;
                icon.transform.Find("Skill").Find("Number").GetComponent<Text>().color = Color.grey;
                // Setting this to 1 makes the badge below subtract the copy equipped on this hero.
                // With 3 owned, 1 held elsewhere and this one equipped, the badge reads "1/3".
                currentCharacterAmount = equippedAbilities.Contains(ability) ? 1 : 0;
            }

            icon.transform.Find("Image").GetComponent<Image>().sprite = sprite;
            icon.transform.Find("Damage").Find("Number").GetComponent<Text>().text = ability.damage.ToString();
            icon.transform.Find("Skill").Find("Number").GetComponent<Text>().text = "x" + ability.skill.ToString();

            // The badge shows free copies over owned copies and appears only with at least two
            // owned copies.
            if (abilityCount[ability] > 1)
            {
                icon.transform.Find("Badge").gameObject.SetActive(true);
                icon.transform.Find("Badge").Find("Number").GetComponent<Text>().text = abilityCount[ability] - (otherCharAbilities[ability] + currentCharacterAmount) + "/" + abilityCount[ability];
            }

            icon.transform.SetParent(grid.transform);
            icon.transform.localScale = objectScale;
        }
    }

    /// <summary>
    /// Rebuilds the equipped grid from equippedAbilities, sums their cost for the cost label and
    /// pads the grid with blank tiles up to eight slots.
    /// </summary>
    public void GetEquippedAbilities()
    {
        Vector3 objectScale = new Vector3(1f, 1f, 1f);

        foreach (Transform child in equippedGrid.transform)
        {
            Destroy(child.gameObject);
        }
        int totalCost = 0;
        int count = 0;

        foreach (Ability ability in equippedAbilities)
        {
            GameObject icon = Instantiate(PanelItem, transform.position, Quaternion.identity);
            UnityEngine.Events.UnityAction onClickAction = () =>
            {
                if(LoadDetails) {
                    ShowDetails(ability);
                }
                else {
                    LoadDetails = true;
                }
            };
            icon.GetComponent<Button>().onClick.AddListener(onClickAction);

            Sprite sprite = Resources.Load<Sprite>("Images/Card/Abilities/" + ability.type);

            icon.transform.Find("Image").GetComponent<Image>().sprite = sprite;
            icon.transform.Find("Damage").Find("Number").GetComponent<Text>().text = ability.damage.ToString();
            icon.transform.Find("Skill").Find("Number").GetComponent<Text>().text = "x" + ability.skill.ToString();

            icon.transform.SetParent(equippedGrid.transform);
            icon.transform.localScale = objectScale;
            totalCost += ability.cost;
            count++;
        }
        // Fills the remaining slots with blank tiles; with five equipped, three blanks are added.
        for(int i = count; i < 8; i++) {
            GameObject icon = Instantiate(PanelItem, transform.position, Quaternion.identity);
            icon.transform.Find("Image").gameObject.SetActive(false);
            icon.transform.Find("Damage").gameObject.SetActive(false);
            icon.transform.Find("Skill").gameObject.SetActive(false);
            icon.transform.Find("Badge").gameObject.SetActive(false);
            icon.transform.SetParent(equippedGrid.transform);
            icon.transform.localScale = objectScale;
        }
        totalCostText.text = i18n.__("Cost") + ": " + totalCost + "/" + maxCost;
    }

    /// <summary>
    /// Fills the detail card for one ability and binds the equip and sell buttons to it, replacing
    /// the listeners of the previously shown ability.
    /// </summary>
    public void ShowDetails(Ability ability)
    {
        AbilityCard.transform.Find("Name Card Body").Find("Name Card").GetComponent<Text>().text = i18n.__(ability.name);
        // A null class id falls back to the localized Common name through GetClassName.
        AbilityCard.transform.Find("Class Body").Find("Class").GetComponent<Text>().text =  GetClassName(ability.characterClassId).ToUpper();
        AbilityCard.transform.Find("Image Body").GetComponent<Image>().overrideSprite = Resources.Load<Sprite>("Images/Card/Abilities/" + ability.type);
        AbilityCard.transform.Find("Description Body").Find("Description").GetComponent<Text>().text = AbilityUtils.GetDescription(i18n, ability);
        AbilityCard.transform.Find("Damage Body").Find("Damage Number").GetComponent<Text>().text = ability.damage.ToString();
        AbilityCard.transform.Find("Skill Body").Find("Skill Number").GetComponent<Text>().text = "x" + ability.skill.ToString();
        AbilityCard.transform.Find("Cost Body").Find("Cost Number").GetComponent<Text>().text = i18n.__("Cost") + ": " + ability.cost.ToString();
        AbilityCard.transform.Find("Rarity Body").Find("Image").GetComponent<Image>().overrideSprite = Resources.Load<Sprite>("Images/Card/rarity_" + ability.rarity);
        // The level line is shown only for abilities with a required level above zero.
        if (ability.requiredLevel > 0)
        {
            AbilityCard.transform.Find("Level Body").gameObject.SetActive(true);
            AbilityCard.transform.Find("Level Body").Find("Text").GetComponent<Text>().text = i18n.__("MinLevel").ToUpper() + " " + ability.requiredLevel.ToString();
        }
        else
        {
            AbilityCard.transform.Find("Level Body").gameObject.SetActive(false);
        }

        abilityEquipButton.onClick.RemoveAllListeners();
        // Toggles the ability in the local loadout; adding runs the checks in order: slot limit,
        // class, level, cost cap, free copies.
        abilityEquipButton.onClick.AddListener(() =>
        {
            if (equippedAbilities.Contains(ability))
            {
                equippedAbilities.Remove(ability);
                abilityEquipButton.transform.GetChild(0).GetComponent<Text>().text = i18n.__("Equip").ToUpper();
            }
            else
            {
                if (equippedAbilities.Count == 8)
                {
                    PopupConfirm.Show(i18n.__("Alert"), i18n.__("MaxAbilities"));
                    return;
                }
                else if(ability.characterClassId != null && ability.characterClassId != character.classId)
                {
                    PopupConfirm.Show(i18n.__("Alert"), i18n.__("AbilityIncompatible"));
                    return;
                }
                else if (ability.requiredLevel > character.exp.level)
                {
                    PopupConfirm.Show(i18n.__("Alert"), i18n.__("ItemRequiredLevel") + ".");
                    return;
                }
                // Cost is summed from the current list; with 100 already equipped, a cost-30
                // ability gives 130, above 120, so it is refused.
                int costSum = 0;
                foreach (Ability a in equippedAbilities)
                {
                    costSum += a.cost;
                }
                if (costSum + ability.cost > maxCost)
                {
                    PopupConfirm.Show(i18n.__("Alert"), i18n.__("MaxCost"));
                    return;
                }
                // Free copies are owned minus held elsewhere; with 2 owned and 2 held by other
                // heroes, 0 remain and the equip is refused.
                if ((abilityCount[ability] - otherCharAbilities[ability]) < 1)
                {
                    PopupConfirm.Show(i18n.__("Alert"), i18n.__("AbilityUsedInOtherChar"));
                    return;
                }
                else
                {
                    equippedAbilities.Add(ability);
                    totalCostText.text = i18n.__("TotalCost") + ": " + (costSum + ability.cost) + "/" + maxCost;
                    abilityEquipButton.transform.GetChild(0).GetComponent<Text>().text = i18n.__("Unequip").ToUpper();
                }
            }

            // Only a click that leaves exactly eight equipped sends the loadout to the server.
            if (equippedAbilities.Count == 8)
            {
                StartCoroutine(NotifyNewAbilities());
            }
            // Set before the redraw so GetAbilities does not replace the card with the first
            // tile's details.
            LoadDetails = false;
            GetAbilities();
            GetEquippedAbilities();
        });
        
        if (equippedAbilities.Contains(ability))
        {
            abilityEquipButton.transform.GetChild(0).GetComponent<Text>().text = i18n.__("Unequip").ToUpper();
        }
        else
        {
            abilityEquipButton.transform.GetChild(0).GetComponent<Text>().text = i18n.__("Equip").ToUpper();
        }

        abilitySellButton.transform.Find("Text").GetComponent<Text>().text = i18n.__("Sell").ToUpper();
        abilitySellButton.onClick.RemoveAllListeners();
        // Rarity 0 abilities cannot be sold: the button is disabled and gets no listener.
        if (ability.rarity == 0 )
        {
            abilitySellButton.GetComponent<Button>().interactable = false;
        }
        else
        {
            abilitySellButton.GetComponent<Button>().interactable = true;
            abilitySellButton.onClick.AddListener(() =>
            {
                CallPopupSellAbility(ability);
            });
        }

    }

    /// <summary>
    /// Sends the shown hero's ability and item ids to the server and, after a 200 response, stores
    /// the refetched user.
    /// </summary>
    IEnumerator NotifyNewAbilities()
    {
        DalnolinHttp dalnolinHttp = new DalnolinHttp(new Dalnolin.Http.Http());
        UserStorage userStorage = new UserStorage();
        Params paramaters = new Params();

        // The request body is an object with an abilities array and an items array of ids.
        JArray items = new JArray();
        JArray abilities = new JArray();

        foreach (Item i in character.items)
        {
            items.Add(i.id);
        }
        foreach (Ability ability in equippedAbilities)
        {
            abilities.Add(ability.id);
        }
        JObject json = new JObject();
        json.Add(new JProperty("abilities", abilities));
        json.Add(new JProperty("items", items));

        // Sends the full loadout, including the hero's current items, to the hero shown. The user is
        // fetched again only after a 200 response, so local storage keeps the server's state.
        yield return dalnolinHttp.Put(paramaters.ApiUrl + "/characters/" + character.id, json.ToString());
        if(dalnolinHttp.response.StatusCode != 200)
        {
            PopupConfirm.Show(i18n.__("Error"), i18n.__("InternalError"));
        }
        else
        {
            yield return dalnolinHttp.Get(paramaters.ApiUrl + "/users");
            if (dalnolinHttp.response.StatusCode == 200)
            {
                userStorage.SaveUserInfo(dalnolinHttp.response.Body);
            }
        }
        yield break;
    }

    /// <summary>
    /// Leaving for the main menu is allowed only with exactly eight abilities equipped.
    /// </summary>
    public void GoBack()
    {
        if(equippedAbilities.Count != 8)
        {
            PopupConfirm.Show(i18n.__("Alert"), i18n.__("MustHave8Abilities"));
        }
        else
        {
            SceneManager.LoadScene("MainMenu");
        }
    }

    /// <summary>
    /// Looks up the localized class name among the stored classes, returning the localized Common
    /// when no class has the given id.
    /// </summary>
    public string GetClassName(string classId)
    {
        var storage = new UserStorage();
        Class[] classes = storage.RetrieveClasses();
        string className = i18n.__("Common");
        foreach(Class c in classes)
        {
            if(c.id == classId)
            {
                className = i18n.__(c.name);
                break;
            }
        }

        return className;
    }

    /// <summary>
    /// Fills and shows the shared Confirm_Box popup for selling this ability; the popup is shown by
    /// moving it to the anchor origin and hidden by moving it to x 2100.
    /// </summary>
    private void OpenSellAlert(Ability ability)
    {
        string abilityName = ability.name;
        string sellPrice = ability.sellPrice.ToString();
        GameObject popup = GameObject.Find("Confirm_Box");

        Text title = popup.transform.Find("Container").Find("Title").GetComponent<Text>();
        title.text = i18n.__("SellAbilityTitle").ToUpper();

        Text description = popup.transform.Find("Container").Find("Description").GetComponent<Text>();
        description.text = i18n.__("Sell") + " \"" + i18n.__(abilityName) + "\" " + i18n.__("for") + " " + sellPrice + " " + i18n.__("gold") + ".";

        // The confirm button's listeners are cleared first so a previous ability's sell action does
        // not fire as well.
        Button button_confirm = popup.transform.Find("Container").Find("Button_Confirm").GetComponent<Button>();
        Text sellButtonText = popup.transform.Find("Container").Find("Button_Confirm").Find("Text").GetComponent<Text>();
        sellButtonText.text = i18n.__("Sell").ToUpper();
        button_confirm.onClick.RemoveAllListeners();
        button_confirm.onClick.AddListener(() => {
            sellButtonText.text = "...";
            StartCoroutine(CallSell(ability));
            RectTransform popup_transform = popup.GetComponent<RectTransform>();
            popup_transform.anchoredPosition = new Vector2(2100, 0);
        });

        // Close only hides the popup; nothing is sent.
        Button button_close = popup.transform.Find("Container").Find("Button_Close").GetComponent<Button>();
        button_close.onClick.RemoveAllListeners();
        button_close.onClick.AddListener(() => {
            RectTransform popup_transform = popup.GetComponent<RectTransform>();
            popup_transform.anchoredPosition = new Vector2(2100, 0);
        });

        RectTransform popupTransform = popup.GetComponent<RectTransform>();
        popupTransform.anchoredPosition = new Vector2(0, 0);
    }

    /// <summary>
    /// Posts the sale and reports the result: 201 refreshes the stored user and shows the gold
    /// received, 403 shows the equipped message, anything else an error.
    /// </summary>
    public IEnumerator CallSell(Ability ability)
    {
        DalnolinHttp dalnolinHttp = new DalnolinHttp(new Dalnolin.Http.Http());
        JObject json = new JObject();
        Params parameters = new Params();

        yield return dalnolinHttp.Post(parameters.ApiUrl + "/abilities/sell/" + ability.id, json.ToString());
        if(dalnolinHttp.response.StatusCode == 201)
        {
            yield return RefreshUser();
            string reciveText = i18n.__("GoldRecived");
            // Puts the sell price in place of the %0 marker in the localized message.
            reciveText = System.Text.RegularExpressions.Regex.Replace(reciveText, "%0", "" + ability.sellPrice);
            PopupConfirm.Show(i18n.__("Success"), i18n.__("SellComplete") + ".\n\n" + reciveText + ".");
        }
        else if(dalnolinHttp.response.StatusCode == 403)
        {
            PopupConfirm.Show(i18n.__("Error"), i18n.__("EquipedSell"));
        }
        else
        {
            PopupConfirm.Show(i18n.__("Error"), i18n.__("InternalError"));
        }
        Start();
        yield break;
    }
    /// <summary>
    /// Stores the refetched user only on a 200 response; otherwise storage keeps its previous copy.
    /// </summary>
    IEnumerator RefreshUser()
    {
        DalnolinHttp dalnolinHttp = new DalnolinHttp(new Dalnolin.Http.Http());
        Params parameters = new Params();
        UserStorage userStorage = new UserStorage();

        yield return dalnolinHttp.Get(parameters.ApiUrl + "/users");
        if (dalnolinHttp.response.StatusCode == 200)
        {
            userStorage.SaveUserInfo(dalnolinHttp.response.Body);
        }
    }

    /// <summary>
    /// Reloads the user from storage and redraws both grids; equippedAbilities and the copy counts
    /// are not recomputed here.
    /// </summary>
    public void UpdateData() {
        UserStorage storage = new UserStorage();
        this.user = storage.RetrieveUserInfo();
        this.listedAbilities = storage.RetrieveAbilities().ToList();

        this.GetAbilities();
        this.GetEquippedAbilities();
    }
    /// <summary>
    /// Lets the sale through when no hero holds the ability, or when owned copies exceed those held
    /// by other heroes plus the one on the shown hero.
    /// </summary>
    private void CallPopupSellAbility(Ability ability)
    {
        bool selected = false;
        bool selectedOnCurrentCharacter = false;
        int currentCharacterAmount = 0;
        UserStorage storage = new UserStorage();
        user = storage.RetrieveUserInfo();
        foreach (Character c in user.characters)
        {
            foreach (Ability a in c.abilities)
            {
                if (a.id == ability.id)
                {
                    selected = true;
                    // Marks whether the hero shown holds a copy, so the sell check counts that
                    // copy as taken.
                    if (c.id == character.id)
                    {
                        selectedOnCurrentCharacter = true;
                        currentCharacterAmount = 1;
                    }
                }
            }
        }
        if (selected)
        {
            // With 2 owned, 1 held elsewhere and 1 on this hero, 2 <= 2 blocks the sale; with 3
            // owned it goes ahead.
            if (abilityCount[ability] <= (otherCharAbilities[ability] + currentCharacterAmount))
            {
                if (selectedOnCurrentCharacter)
                {
                    PopupConfirm.Show(i18n.__("Alert"), i18n.__("EquipedSell"));
                }
                else
                {
                    PopupConfirm.Show(i18n.__("Alert"), i18n.__("EquipedSell") + "(" + i18n.__("OtherEquipped") + ")");
                }
            }
            else
            {
                OpenSellAlert(ability);
            }
        }
        else
        {
            OpenSellAlert(ability);
        }
    }

    /// <summary>
    /// Redraws the hero row: the default hero as the selected tile, others as clickable tiles, and
    /// add-hero slots after them.
    /// </summary>
    public void ShowUserData(User allUserInfo)
    {
        Vector3 objectScale = new Vector3(1f, 1f, 1f);
        // This overwrites the id chosen on the screen with the user's default hero id.
        CharacterIDHolder.id = allUserInfo.characterId;
  
        int activeHeroes = 0;
        foreach (Transform child in Grid.transform)
        {
            Destroy(child.gameObject);
        }

        foreach (var character in allUserInfo.characters)
        {
            // The default hero's tile has no click handler.
            if (allUserInfo.characterId.Equals(character.id))
            {
                GameObject icon = Instantiate(SelectedHero, transform.position, Quaternion.identity);
                Sprite sprite = Resources.Load<Sprite>("Images/Classes/" + ClassUtils.GetClassName(character.classId)+"_Hexagon");
                icon.transform.GetChild(0).GetComponent<Image>().sprite = sprite;
                icon.transform.GetChild(1).GetChild(0).GetComponent<Text>().text = i18n.__("L") + ". " + character.exp.level;

                icon.transform.SetParent(Grid.transform);
                icon.transform.localScale = objectScale;
            }
            else
            {
                GameObject icon = Instantiate(MyHero, transform.position, Quaternion.identity);
                UnityEngine.Events.UnityAction onClickAction = () =>
                {
                    // Switching hero is refused until the shown hero has eight abilities equipped.
                    if(equippedAbilities.Count != 8) {
                        PopupConfirm.Show(i18n.__("Alert"), i18n.__("MustHave8Abilities"));
                        return;
                    }
                    // LoadData reads this id to rebuild the screen for the clicked hero, then
                    // SetDefaultCharacter saves it as the default.
                    CharacterIDHolder.id = character.id;
                    LoadData();
                    StartCoroutine(SetDefaultCharacter(character.id));
                };
                icon.GetComponent<Button>().onClick.AddListener(onClickAction);

                Sprite sprite = Resources.Load<Sprite>("Images/Classes/" + ClassUtils.GetClassName(character.classId)+"_Hexagon");
                icon.transform.GetChild(0).GetComponent<Image>().sprite = sprite;
                icon.transform.GetChild(1).GetChild(0).GetComponent<Text>().text = i18n.__("L") + ". " + character.exp.level;

                icon.transform.SetParent(Grid.transform);
                icon.transform.localScale = objectScale;
            }
            activeHeroes++;
        }
        // Add-hero slots fill the row up to three tiles, or up to two when only one hero exists:
        // one hero gives one slot, two heroes one slot, three heroes none.
        int totalCharacters = 3;
        if(activeHeroes == 1) {
            totalCharacters = 2;
        }
        for (int heroId = activeHeroes; heroId < totalCharacters; heroId++)
        {
            GameObject icon = Instantiate(AddHero, transform.position, Quaternion.identity);
            UnityEngine.Events.UnityAction onClickAction = () =>
            {
                SceneManager.LoadScene("SelectClass");
            };
            icon.GetComponent<Button>().onClick.AddListener(onClickAction);
            icon.transform.SetParent(Grid.transform);
            icon.transform.localScale = objectScale;
        }
    }

    /// <summary>
    /// Marks the given hero as default in a copy of the stored user to redraw the hero row and name
    /// label at once, then saves the choice on the server and refetches the user.
    /// </summary>
    public IEnumerator SetDefaultCharacter(string id)
    {

        User allUserInfo = this.userStorage.RetrieveUserInfo();
        allUserInfo.characterId = id;
        ShowUserData(allUserInfo);
        DalnolinHttp dalnolinHttp = new DalnolinHttp(new Dalnolin.Http.Http());
        UserStorage userStorage = new UserStorage();
        Params paramaters = new Params();
        // Request body for the PUT, with the hero id under characterId.
        Dictionary<string, string> data = new Dictionary<string, string>() { { "characterId", id } };

        foreach (Character character in allUserInfo.characters) {
            if (allUserInfo.characterId.Equals(character.id)) {
                // The label reads the hero's name and localized class name in upper case,
                // separated by a slash.
                Text nameText = GameObject.Find("Equipped_Abilities").transform.Find("Border").Find("Hero Name").GetComponent<Text>();
                nameText.text = character.name.ToUpper() + " / " + ClassUtils.GetLocalizedClassName(character.classId).ToUpper();
                break;
            }
        }
        // The default hero is saved on the server, then the user is fetched again. The fetched
        // body is stored only after a 200 response.
        yield return dalnolinHttp.Put(paramaters.ApiUrl + "/users", Http.DictionaryToJson(data));

        if (dalnolinHttp.response.StatusCode == 200)
        {
            yield return dalnolinHttp.Get(paramaters.ApiUrl + "/users");
            if (dalnolinHttp.response.StatusCode == 200)
            {
                userStorage.SaveUserInfo(dalnolinHttp.response.Body);
            }
        }
        yield break;
    }
}
