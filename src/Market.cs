/*
 * Drives a market screen that shows, in one grid, either the public orders fetched from the server
 * or the player's own items and abilities as cards, with a detail panel and a buy, delete or sell
 * action for the selected card. Start counts what each character has equipped and calls
 * UpdateData, which reloads the user from storage and starts GetOrders; that coroutine saves the
 * server's list and hands off to SetOrders. SetOrders and SetUserObjects clear the grid and call
 * LoadItem or LoadAbility for each entry, and the first card loaded fills the detail panel. The
 * static fields first, showEquiped, selectedId and selectedOrder carry state between these calls
 * and the button handlers. Purchases, deletions and new sell orders run as coroutines that refresh
 * the stored user and call UpdateData again on success.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Dalnolin.Params;
using Dalnolin.Http;
using Dalnolin.Data;
using Dalnolin.Utils;
using Mgl;
using Newtonsoft.Json.Linq;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.Networking;
using UnityEngine.Events;

public class Market : MonoBehaviour
{
    /// <summary>
    /// Prefab cloned by LoadItem for each item card; it needs a Button, an Image and a child named
    /// "Image".
    /// </summary>
    public GameObject Item;
    /// <summary>
    /// Prefab cloned by LoadAbility; besides a Button and an Image it needs children "Image",
    /// "Damage" and "Skill", the last two each holding a "Number" text.
    /// </summary>
    public GameObject Ability;
    /// <summary>
    /// Only one of PanelItems, PanelItemsPocket and PanelAbilityCard is active at a time:
    /// ShowItemDetails picks between the first two by item type, and ShowAbilityDetails shows the
    /// third.
    /// </summary>
    public GameObject PanelItems;
    public GameObject PanelItemsPocket;
    public GameObject PanelAbilityCard;
    /// <summary>
    /// Shown only together with the ability card; item details use the Button_Buy_Item inside their
    /// own panel instead.
    /// </summary>
    public GameObject ButtonAbility;
    /// <summary>
    /// Id of the object on the selected card, set on each card click and by the first card a
    /// rebuild loads.
    /// </summary>
    public static string selectedId;
    public Sprite nonSelectedBg;
    public Sprite selectedBg;

    /// <summary>
    /// Read by LoadItem and LoadAbility while a card is built: true makes the card grey and
    /// unsellable. SetUserObjects sets it per object just before loading it and resets it at the
    /// end, and SetOrders clears it, so order cards load as normal cards.
    /// </summary>
    public static bool showEquiped = false;

    // For selling
    public static Order selectedOrder;

    /// <summary>
    /// PanelItem and PanelAbility are hidden at the start of every list rebuild and in both
    /// checkbox handlers.
    /// </summary>
    public GameObject PanelItem;
    public GameObject PanelAbility;
    public GameObject PanelShop;
    public GameObject GridIAP;
    /// <summary>
    /// Parent of every card; each rebuild destroys all of its children before adding new ones.
    /// </summary>
    public GameObject Grid;
    public Image AddSection;
    public Image SearchSection;
    public Text ItemTitle;
    /// <summary>
    /// Shows the balance as fragments divided by 10^8.
    /// </summary>
    public Text DALNOLIN;
    /// <summary>
    /// Kept empty while a rebuild adds cards, and set to a localized message when it adds none.
    /// </summary>
    public Text NoOrders;
    /// <summary>
    /// Sell-price popup, shown at anchored position (0,0) and hidden at (4000,0); its
    /// Fragment_Amount text holds the price in whole units.
    /// </summary>
    public GameObject PlaceBuyPrice;
    /// <summary>
    /// Backdrop that is shown together with the price popup and hidden when it closes.
    /// </summary>
    public GameObject Opacity;
    /// <summary>
    /// Its listener is replaced each time the price popup opens, so a click sells the order
    /// selected at that moment.
    /// </summary>
    public Button PlacePriceButton;

    /// <summary>
    /// Activated by SetOrders on each rebuild of the order list.
    /// </summary>
    public GameObject SetActive;

    /// <summary>
    /// Localization singleton taken in Start; every label on this screen goes through its __
    /// lookup.
    /// </summary>
    private I18n i18n;
    /// <summary>
    /// Last user loaded from storage by UpdateData; its id decides which orders belong to the
    /// player, and its items and abilities are what SetUserObjects lists.
    /// </summary>
    private User User;
    /// <summary>
    /// ItemsArray and AbilitiesArray are the tables LoadItem and LoadAbility search by id to turn
    /// an order's objectId into displayable data.
    /// </summary>
    private Item[] ItemsArray;
    private Ability[] AbilitiesArray;
    /// <summary>
    /// First child of the "CheckboxActive" button; its active state is the checkbox value, which
    /// means "only my orders" in the order list and "show equipped" in the object list.
    /// </summary>
    private GameObject activeCheckbox;

    /// <summary>
    /// Local store for user, items, abilities, orders and classes; GetOrders swaps in a fresh
    /// instance before each fetch.
    /// </summary>
    private UserStorage UserStorage = new UserStorage();

    /// <summary>
    /// abilityCount and itemCount count copies seen so far in the current SetUserObjects pass and
    /// are reset at its start.
    /// </summary>
    private Dictionary<Ability, int> abilityCount = new Dictionary<Ability, int>();
    /// <summary>
    /// abilityTotalEquipped and itemTotalEquipped are filled once by initializeTotalEquipped from
    /// Start; later rebuilds reuse these totals.
    /// </summary>
    private Dictionary<Ability, int> abilityTotalEquipped = new Dictionary<Ability, int>();

    private Dictionary<Item, int> itemCount = new Dictionary<Item, int>();
    private Dictionary<Item, int> itemTotalEquipped = new Dictionary<Item, int>();

    /// <summary>
    /// When true, the next card loaded also selects its order and fills the detail panel, then
    /// clears it. Rebuilds and GoBack set it back to true; being static, it keeps its value across
    /// scene loads.
    /// </summary>
    public static bool first = true;

    void Start()
    {
        i18n = I18n.Instance;
        ItemTitle.text = i18n.__("MarketOrdersTitle");

        // The scene must hold an active object named "CheckboxActive" whose first child carries an
        // Image and which has a "Text_Checkbox" text; the checkbox starts unchecked.
        var activeCheckboxContainer = GameObject.Find("CheckboxActive");
        activeCheckbox = activeCheckboxContainer.transform.GetChild(0).GetComponent<Image>().gameObject;
        activeCheckbox.SetActive(false);
        var checkboxText = activeCheckboxContainer.transform.Find("Text_Checkbox").GetComponent<Text>();
        checkboxText.text = i18n.__("OnlyMyOrders");

        // The equipped totals must exist before any SetUserObjects call, which compares each copy
        // against them.
        initializeTotalEquipped();
        
        UpdateData();
    }

    /// <summary>
    /// Reloads user, items and abilities from local storage, not from the server, then refreshes
    /// the order list in the background.
    /// </summary>
    public void UpdateData() {
        User = UserStorage.RetrieveUserInfo();
        ItemsArray = UserStorage.RetrieveItems();
        AbilitiesArray = UserStorage.RetrieveAbilities();
        // The balance is divided by 10^8 and printed with eight decimals: 250000000 fragments
        // shows as 2.50000000.
        var valueFragments = User.fragments / Math.Pow(10, 8);
        DALNOLIN.text = valueFragments.ToString("F8");
        
        // Runs as a coroutine, so UpdateData returns before the fetch ends and the grid is rebuilt
        // later.
        StartCoroutine(GetOrders());
    }

    public IEnumerator GetOrders() {
        PanelAbility.SetActive(false);
        PanelItem.SetActive(false);

        // A new request object is built per call, and its response is read only after the yield
        // completes.
        DalnolinHttp dalnolinHttp = new DalnolinHttp(new Http(), null);
        UserStorage = new UserStorage();
        Params paramaters = new Params();

        yield return dalnolinHttp.Get(paramaters.ApiUrl + "/market");
        // The order list is saved first because SetOrders reads orders from storage, not from the
        // response. It is replaced only on 200, so an error keeps the last orders.
        if (dalnolinHttp.response.StatusCode == 200)
            UserStorage.SaveOrders(dalnolinHttp.response.Body);
        SetOrders();
    }

    /// <summary>
    /// Rebuilds the grid from the stored order list; here the checkbox limits it to the player's
    /// own orders.
    /// </summary>
    public void SetOrders() {
        PanelAbility.SetActive(false);
        PanelItem.SetActive(false);
        NoOrders.text = String.Empty;

        var activeCheckboxContainer = GameObject.Find("CheckboxActive");
        activeCheckbox = activeCheckboxContainer.transform.GetChild(0).GetComponent<Image>().gameObject;
        var checkboxText = activeCheckboxContainer.transform.Find("Text_Checkbox").GetComponent<Text>();
        checkboxText.text = i18n.__("OnlyMyOrders");

        // Listeners are cleared first because SetOrders and SetUserObjects share this one button;
        // without it a click would run both rebuilds and each rebuild would stack another
        // listener.
        activeCheckboxContainer.GetComponent<Button>().onClick.RemoveAllListeners();
        activeCheckboxContainer.GetComponent<Button>().onClick.AddListener(() =>
        {
            // Flipping the child image is the checkbox toggle; the handler then rebuilds the list
            // with the new value.
            activeCheckbox.SetActive(!activeCheckbox.activeSelf);
            PanelAbility.SetActive(false);
            PanelItem.SetActive(false);

            SetOrders();
        });

        showEquiped = false;
        SetActive.SetActive(true);

        ItemTitle.text = i18n.__("MarketOrdersTitle");
        Vector3 objectScale = new Vector3(1, 1, 1);

        // Makes the first card loaded below populate the detail panel.
        first = true;

        // Objects
        foreach (Transform child in Grid.transform) {
            // Destroy takes effect at the end of the frame, so removing children inside this loop
            // does not disturb the iteration.
            GameObject.Destroy(child.gameObject);
        }

        int qtdOrders = 0;

        Order[] items = UserStorage.RetrieveOrders();
        foreach (Order order in items)
        {
            // With the filter on, an order is hidden only when it has a userId belonging to
            // someone else; orders with a null userId stay visible.
            if (activeCheckbox.activeSelf && order.userId != null && order.userId != User.id) {
                continue;
            }

            // Types other than "items" and "abilities" add no card but are still counted below, so
            // such an order alone keeps the empty message from showing.
            switch (order.type) {
                case "items":
                    LoadItem(order, objectScale);
                    break;
                case "abilities":
                    LoadAbility(order, objectScale);
                    break;
            }

            qtdOrders++;
        }

        if (qtdOrders == 0) {
            NoOrders.text = i18n.__("NoOrdersShow");
        }
    }

    /// <summary>
    /// Lists the player's own items and abilities as cards built from fake orders; here the
    /// checkbox means "show equipped", and equipped copies appear only when it is on.
    /// </summary>
    public void SetUserObjects() {
        PanelAbility.SetActive(false);
        PanelItem.SetActive(false);
        NoOrders.text = String.Empty;

        var activeCheckboxContainer = GameObject.Find("CheckboxActive");
        activeCheckbox = activeCheckboxContainer.transform.GetChild(0).GetComponent<Image>().gameObject;
        var checkboxText = activeCheckboxContainer.transform.Find("Text_Checkbox").GetComponent<Text>();
        checkboxText.text = i18n.__("ShowEquipped");

        activeCheckboxContainer.GetComponent<Button>().onClick.RemoveAllListeners();
        activeCheckboxContainer.GetComponent<Button>().onClick.AddListener(() =>
        {
            activeCheckbox.SetActive(!activeCheckbox.activeSelf);
            PanelAbility.SetActive(false);
            PanelItem.SetActive(false);

            SetUserObjects();
        });

        showEquiped = true;
        // Counters restart so each rebuild counts copies from one.
        abilityCount = new Dictionary<Ability, int>();
        itemCount = new Dictionary<Item, int>();

        ItemTitle.text = i18n.__("MarketUserObjectTitle");
        Vector3 objectScale = new Vector3(1, 1, 1);

        first = true;

        // Objects
        foreach (Transform child in Grid.transform) {
            // Destroy is deferred to the end of the frame, so the loop over Grid's children is not
            // disturbed.
            GameObject.Destroy(child.gameObject);
        }

        int qtdOrders = 0;

        foreach (Item item in User.items)
        {
            // Objects of rarity 0 are never listed, in either loop.
            if (item.rarity == 0)
                continue;
                
            // Reset for each object, so a greyed card does not leave the next one grey.
            showEquiped = false;
            if (itemCount.ContainsKey(item))
            {
                itemCount[item]++;
            }
            else
            {
                itemCount[item] = 1;
            }

            // The id "fakeorder" with price 0 is the pair the detail methods test to offer Sell
            // instead of Delete, and User.id as owner makes them treat the object as the player's.
            Order order = new Order("fakeorder", User.id, item.id, "items", 0);

            // The first copies up to the equipped total count as equipped. Example: three copies
            // the dictionary treats as one key, one equipped: copy 1 has count 1 ≤ 1 and is
            // equipped, copies 2 and 3 are sellable; checkbox off shows two cards, on shows three
            // with the first grey.
            if (itemTotalEquipped.ContainsKey(item) && itemCount[item] <= itemTotalEquipped[item])
            {
                if (activeCheckbox.activeSelf) {
                    showEquiped = true;
                } else {
                    continue;
                }
            }

            // Only cards actually loaded are counted, so a player whose every object is equipped
            // sees the empty message while the checkbox is off.
            qtdOrders++;

            LoadItem(order, objectScale);
        }

        // Abilities follow the same rarity, counting and equipped rules as items.
        foreach (Ability ability in User.abilities)
        {
            if (ability.rarity == 0)
                continue;

            showEquiped = false;
            if (abilityCount.ContainsKey(ability))
            {
                abilityCount[ability]++;
            }
            else
            {
                abilityCount[ability] = 1;
            }
            
            Order order = new Order("fakeorder", User.id, ability.id, "abilities", 0);

            if (abilityTotalEquipped.ContainsKey(ability) && abilityCount[ability] <= abilityTotalEquipped[ability])
            {
                if (activeCheckbox.activeSelf) {
                    showEquiped = true;
                } else {
                    continue;
                }
            }

            qtdOrders++;

            LoadAbility(order, objectScale);
        }

        // Cleared so cards loaded later outside this method are not greyed.
        showEquiped = false;

        if (qtdOrders == 0) {
            NoOrders.text = i18n.__("NoObjectsToSell");
        }
    }

    /// <summary>
    /// Builds one ability card for an order, wires its click to show the details, and adds it to
    /// the grid.
    /// </summary>
    public void LoadAbility(Order order, Vector3 vector) {

        // Spawned at this object's position; its final place comes from the grid once it is
        // parented there.
        var newItem = Instantiate(Ability, transform.position, Quaternion.identity);

        // Get ability data
        Ability orderAbility = null;

        bool canSell = false;

        // canSell is captured by the click handler and passed to ShowAbilityDetails, where false
        // turns the Sell button into the equipped alert.
        if (showEquiped) {
            newItem.GetComponent<Image>().color = Color.grey;
            newItem.transform.Find("Image").GetComponent<Image>().color = Color.grey;
            newItem.transform.Find("Damage").GetComponent<Image>().color = Color.grey;
            newItem.transform.Find("Damage").Find("Number").GetComponent<Text>().color = Color.grey;
            newItem.transform.Find("Skill").GetComponent<Image>().color = Color.grey;
            newItem.transform.Find("Skill").Find("Number").GetComponent<Text>().color = Color.grey;

            canSell = false;
        } else {
            canSell = true;
        }

        // Takes the first ability whose id matches the order's objectId.
        foreach (var ability in AbilitiesArray)
        {
            if (ability.id == order.objectId)
            {
                orderAbility = ability;
                break;
            }
        }

        // The closure captures this card's own order and canSell, so each card keeps its values
        // after the loop moves on.
        UnityAction action = () =>
        {
            selectedId = orderAbility.id;
            selectedOrder = order;
            ShowAbilityDetails(orderAbility, order, canSell);
        };

        // Only the first card after first was set to true fills the panel and becomes the selected
        // order.
        if (first) {
            selectedId = order.objectId;
            selectedOrder = order;
            ShowAbilityDetails(orderAbility, order, canSell);
            first = false;
        }

        // Clearing listeners drops any that came with the prefab before the card's own action is
        // added.
        newItem.GetComponent<Button>().onClick.RemoveAllListeners();
        newItem.GetComponent<Button>().onClick.AddListener(action);

        // Card art is loaded from Resources by ability type, so a sprite must exist at
        // "Images/Card/Abilities/<type>".
        newItem.transform.Find("Image").GetComponent<Image>().sprite = Resources.Load<Sprite>("Images/Card/Abilities/" + orderAbility.type);
        newItem.transform.Find("Damage").Find("Number").GetComponent<Text>().text = orderAbility.damage.ToString();
        newItem.transform.Find("Skill").Find("Number").GetComponent<Text>().text = "x" + orderAbility.skill.ToString();

        // SetParent keeps the world transform by default, which can change the local scale; the
        // scale is therefore set again afterwards.
        newItem.transform.SetParent(Grid.transform);
        newItem.transform.localScale = vector;
    }

    /// <summary>
    /// Same flow as LoadAbility for items, except that only the card background is greyed for
    /// equipped copies.
    /// </summary>
    public void LoadItem(Order order, Vector3 vector){
        var newItem = Instantiate(Item, transform.position, Quaternion.identity);

        // Get item data
        Item orderItem = null;

        bool canSell = false;

        if (showEquiped) {
            newItem.GetComponent<Image>().color = Color.grey;

            canSell = false;
        } else {
            canSell = true;
        }

        // The loop has no break, so if several entries share the id the last one is used.
        foreach (var item in ItemsArray)
        {
            if (item.id == order.objectId)
            {
                orderItem = item;
            }
        }

        UnityAction action = () =>
        {
            selectedId = orderItem.id;
            selectedOrder = order;
            ShowItemDetails(orderItem, order, canSell);
        };

        // selectedId is taken from the matched item, which has the same id as order.objectId.
        if (first) {
            selectedId = orderItem.id;
            selectedOrder = order;
            ShowItemDetails(orderItem, order, canSell);
            first = false;
        }

        newItem.GetComponent<Button>().onClick.RemoveAllListeners();
        newItem.GetComponent<Button>().onClick.AddListener(action);

        Sprite itemSprite;
        // Pocket items use the "On" sprite in their artifact folder; every other type uses a
        // sprite named after the item.
        switch (orderItem.type)
        {
            case "POCKET":
                itemSprite = Resources.Load<Sprite>("Items/Artifacts/" + orderItem.name + "/On");
                break;
            default:
                itemSprite = Resources.Load<Sprite>("Items/" + orderItem.name);
                break;
        }
        newItem.transform.Find("Image").GetComponent<Image>().sprite = itemSprite;

        newItem.transform.SetParent(Grid.transform);
        newItem.transform.localScale = vector;
    }

    void Update() {
		
	}

    /// <summary>
    /// Fills the item detail panel, using the pocket layout for type "POCKET", then rewires
    /// Button_Buy_Item according to who owns the order.
    /// </summary>
    public void ShowItemDetails(Item item, Order order, bool canSell) {
        Transform panelItemContent;

        if (item.type != "POCKET")
        {
            PanelItems.SetActive(true);
            PanelItemsPocket.SetActive(false);
            PanelAbilityCard.SetActive(false);
            ButtonAbility.SetActive(false);

            panelItemContent = PanelItems.transform.Find("Panel_Content");

            panelItemContent.Find("Item_Name").GetComponent<Text>().text = i18n.__(item.name).ToUpper();
            panelItemContent.Find("Class_Name").GetComponent<Text>().text = i18n.__(GetClassName(item.characterClassId)).ToUpper();

            panelItemContent.Find("Health").Find("Health_Text").GetComponent<Text>().text = "+" + item.life.ToString() + " " + i18n.__("OfLife").ToUpper();
            panelItemContent.Find("Energy").Find("Energy_Text").GetComponent<Text>().text = "+" + item.energy.ToString() + " " + i18n.__("OfEnergy").ToUpper();

            panelItemContent.Find("Level").gameObject.SetActive(false);
            if (item.requiredLevel > 0)
            {
                panelItemContent.Find("Level").gameObject.SetActive(true);
                panelItemContent.Find("Level").Find("Level_Text").GetComponent<Text>().text = i18n.__("MinLevel").ToUpper() + " " + item.requiredLevel.ToString();
            }

            panelItemContent.Find("Item_Description").GetComponent<Text>().text = i18n.__(item.name + "Description").ToUpper() + ".";

            Image imageItem = panelItemContent.Find("Item_Content").Find("Item_Image").GetComponent<Image>();
            imageItem.overrideSprite = Resources.Load<Sprite>("Items/" + item.name);

            // The Equip and Sell buttons stay hidden; the buy button serves buy, sell and delete,
            // and the label set here is replaced by the ownership block after the branches.
            panelItemContent.Find("Button_Equip_Item").gameObject.SetActive(false);
            panelItemContent.Find("Button_Sell_Item").gameObject.SetActive(false);
            panelItemContent.Find("Button_Buy_Item").gameObject.SetActive(true);
            panelItemContent.Find("Button_Buy_Item").Find("Text").GetComponent<Text>().text = i18n.__("Buy").ToUpper();
        } else {
            PanelItems.SetActive(false);
            PanelItemsPocket.SetActive(true);
            PanelAbilityCard.SetActive(false);
            ButtonAbility.SetActive(false);

            // Pocket stats come from a lookup by name rather than from the Item; the cost line and
            // the passive and active rows all read from it.
            PocketItem pocketItem = PocketItemUtils.GetByName(item.name);

            panelItemContent = PanelItemsPocket.transform.Find("Panel_Content");

            panelItemContent.Find("Item_Name").GetComponent<Text>().text = i18n.__(item.name).ToUpper();
            panelItemContent.Find("Class_Name").GetComponent<Text>().text = i18n.__(GetClassName(item.characterClassId)).ToUpper();

            panelItemContent.Find("Health").Find("Health_Text").GetComponent<Text>().text = "+" + item.life.ToString() + " " + i18n.__("OfLife").ToUpper();
            panelItemContent.Find("Energy").Find("Energy_Text").GetComponent<Text>().text = "+" + item.energy.ToString() + " " + i18n.__("OfEnergy").ToUpper();

            panelItemContent.Find("Level").gameObject.SetActive(false);
            // Example label: a pocket item with active cost 5 reads "CONSUME 5 OF ENERGY WHEN
            // ACTIVATING" in whatever the translations give.
            panelItemContent.Find("Cost").Find("Text").GetComponent<Text>().text = i18n.__("Consume").ToUpper() + " " + pocketItem.active.cost.ToString() + " " + i18n.__("OfEnergy").ToUpper() + " " + i18n.__("WhenActivating").ToUpper();
            
            if (item.requiredLevel > 0)
            {
                panelItemContent.Find("Level").gameObject.SetActive(true);
                panelItemContent.Find("Level").Find("Level_Text").GetComponent<Text>().text = i18n.__("MinLevel").ToUpper() + " " + item.requiredLevel.ToString();
            }

            Transform passive = panelItemContent.Find("Passive");
            passive.Find("Health").Find("Text").GetComponent<Text>().text = "+" + pocketItem.passive.life.ToString() + " " + i18n.__("OfLife").ToUpper();
            passive.Find("Energy").Find("Text").GetComponent<Text>().text = "+" + pocketItem.passive.energy.ToString() + " " + i18n.__("OfEnergy").ToUpper();
            passive.Find("Damage").Find("Text").GetComponent<Text>().text = "+" + pocketItem.passive.damage.ToString() + " " + i18n.__("OfDamage").ToUpper();

            Transform active = panelItemContent.Find("Active");
            active.Find("Health").Find("Text").GetComponent<Text>().text = "+" + pocketItem.active.life.ToString() + " " + i18n.__("OfLife").ToUpper();
            active.Find("Energy").Find("Text").GetComponent<Text>().text = "+" + pocketItem.active.energy.ToString() + " " + i18n.__("OfEnergy").ToUpper();
            active.Find("Damage").Find("Text").GetComponent<Text>().text = "+" + pocketItem.active.damage.ToString() + " " + i18n.__("OfDamage").ToUpper();

            Image imageItem = panelItemContent.Find("Item_Content").Find("Item_Image").GetComponent<Image>();
            imageItem.overrideSprite = Resources.Load<Sprite>("Items/Artifacts/" + item.name + "/On");

            panelItemContent.Find("Button_Equip_Item").gameObject.SetActive(false);
            panelItemContent.Find("Button_Sell_Item").gameObject.SetActive(false);
            panelItemContent.Find("Button_Buy_Item").gameObject.SetActive(true);
            panelItemContent.Find("Button_Buy_Item").Find("Text").GetComponent<Text>().text = i18n.__("Buy").ToUpper();
        }

        // Three cases: the player's unsold object (fake order at price 0) gets Sell, the player's
        // real order gets Delete, and anyone else's order gets Buy.
        if (order.userId == User.id) {
            if (order.id == "fakeorder" && order.sellPrice == 0) {
                var buyButton = panelItemContent.Find("Button_Buy_Item").GetComponent<Button>();
                buyButton.GetComponent<Image>().enabled = true;
                buyButton.transform.Find("Text").GetComponent<Text>().text = i18n.__("Sell").ToUpper();
                
                buyButton.onClick.RemoveAllListeners();
                // An equipped copy only opens the alert explaining it cannot be sold; a free copy
                // opens the price popup.
                if (!canSell) {
                    buyButton.onClick.AddListener(() =>
                    {
                        OpenEquipedAlert();
                    });
                } else {
                    buyButton.onClick.AddListener(() =>
                    {
                        OpenPlacePricePopUp();
                    });
                }
            } else {
                var buyButton = panelItemContent.Find("Button_Buy_Item").GetComponent<Button>();
                buyButton.GetComponent<Image>().enabled = true;
                buyButton.transform.Find("Text").GetComponent<Text>().text = i18n.__("Delete").ToUpper();
                
                buyButton.onClick.RemoveAllListeners();
                buyButton.onClick.AddListener(() =>
                {
                    OpenDeleteAlert(item.name);
                });
            }
        } else {
            // The buy alert gets the raw sellPrice, not divided by 10^8 as the balance is.
            var buyButton = panelItemContent.Find("Button_Buy_Item").GetComponent<Button>();
            buyButton.GetComponent<Image>().enabled = true;
            buyButton.transform.Find("Text").GetComponent<Text>().text = i18n.__("Buy").ToUpper();
            
            buyButton.onClick.RemoveAllListeners();
            buyButton.onClick.AddListener(() =>
            {
                OpenBuyAlert(item.name, order.sellPrice.ToString());
            });
        }
    }

    /// <summary>
    /// Fills the ability card and rewires ButtonAbility with the same three ownership cases as
    /// ShowItemDetails.
    /// </summary>
    public void ShowAbilityDetails(Ability ability, Order order, bool canSell) {
        PanelItems.SetActive(false);
        PanelItemsPocket.SetActive(false);
        PanelAbilityCard.SetActive(true);
        ButtonAbility.SetActive(true);
        
        GameObject panelAbility = PanelAbilityCard;

        panelAbility.transform.Find("Name Card Body").Find("Name Card").GetComponent<Text>().text = i18n.__(ability.name);
        // The class name is uppercased but not passed through i18n here, unlike the item panels.
        panelAbility.transform.Find("Class Body").Find("Class").GetComponent<Text>().text = GetClassName(ability.characterClassId).ToUpper();
        panelAbility.transform.Find("Image Body").GetComponent<Image>().overrideSprite = Resources.Load<Sprite>("Images/Card/Abilities/" + ability.type);
        panelAbility.transform.Find("Description Body").Find("Description").GetComponent<Text>().text = AbilityUtils.GetDescription(i18n, ability);
        panelAbility.transform.Find("Damage Body").Find("Damage Number").GetComponent<Text>().text = ability.damage.ToString();
        panelAbility.transform.Find("Skill Body").Find("Skill Number").GetComponent<Text>().text = "x" + ability.skill.ToString();
        panelAbility.transform.Find("Cost Body").Find("Cost Number").GetComponent<Text>().text = i18n.__("Cost") + ": " + ability.cost.ToString();
        panelAbility.transform.Find("Rarity Body").Find("Image").GetComponent<Image>().overrideSprite = Resources.Load<Sprite>("Images/Card/rarity_" + ability.rarity);

        // Level is hidden first and shown again only when a minimum level exists, so a
        // previous ability's level does not stay on screen.
        panelAbility.transform.Find("Level Body").gameObject.SetActive(false);
        if (ability.requiredLevel > 0)
        {
            panelAbility.transform.Find("Level Body").gameObject.SetActive(true);
            panelAbility.transform.Find("Level Body").Find("Text").GetComponent<Text>().text = i18n.__("MinLevel").ToUpper() + " " + ability.requiredLevel.ToString();
        }

        // Own fake order at price 0 means Sell, own real order means Delete, any other order means
        // Buy.
        if (order.userId == User.id) {
            if (order.id == "fakeorder" && order.sellPrice == 0) {
                ButtonAbility.transform.Find("Text").GetComponent<Text>().text = i18n.__("Sell").ToUpper();
                
                var buyButton = ButtonAbility.GetComponent<Button>();
                buyButton.onClick.RemoveAllListeners();
                if (!canSell) {
                    buyButton.onClick.AddListener(() =>
                    {
                        OpenEquipedAlert();
                    });
                } else {
                    buyButton.onClick.AddListener(() =>
                    {
                        OpenPlacePricePopUp();
                    });
                }
            } else {
                ButtonAbility.transform.Find("Text").GetComponent<Text>().text = i18n.__("Delete").ToUpper();
                
                var buyButton = ButtonAbility.GetComponent<Button>();
                buyButton.onClick.RemoveAllListeners();
                buyButton.onClick.AddListener(() =>
                {
                    OpenDeleteAlert(ability.name);
                });
            }
        } else {
            ButtonAbility.transform.Find("Text").GetComponent<Text>().text = i18n.__("Buy").ToUpper();

            var buyButton = ButtonAbility.GetComponent<Button>();
            buyButton.onClick.RemoveAllListeners();
            buyButton.onClick.AddListener(() =>
            {
                OpenBuyAlert(ability.name, order.sellPrice.ToString());
            });
        }
    }

    /// <summary>
    /// Searches the stored classes linearly and returns the first matching name, or "Common" when
    /// none matches; it reads storage on every call.
    /// </summary>
    public string GetClassName(string classId) {
        var UserStorage = new UserStorage();
        var Classes = UserStorage.RetrieveClasses();

        var className = "Common";
        foreach (Class cc in Classes) {
            if (cc.id == classId) {
                className = cc.name;
                break;
            }
        }

        return className;
    }

    /// <summary>
    /// The name and price only fill the text; confirming buys selectedOrder, whichever card set it
    /// last.
    /// </summary>
    public void OpenBuyAlert(string name, string price) {
        // Confirm_Box is shown by moving it to (0,0) and hidden by moving it to (2100,0), not
        // deactivated, so GameObject.Find, which skips inactive objects, can still reach it.
        var popup = GameObject.Find("Confirm_Box");
        var title = popup.transform.Find("Title").GetComponent<Text>();
        title.text = i18n.__("CompleteBuy").ToUpper();

        var description = popup.transform.Find("Description").GetComponent<Text>();
        description.text = i18n.__("Buy") + " \"" + i18n.__(name) + "\" " + i18n.__("for") + " " + price + " " + i18n.__("fragments") + ".";

        var buyButton = popup.transform.Find("Button_Confirm").GetComponent<Button>();
        var buyButtonText = popup.transform.Find("Button_Confirm").Find("Text").GetComponent<Text>();
        buyButtonText.text = i18n.__("Buy").ToUpper();
        buyButton.onClick.RemoveAllListeners();
        // Listeners are replaced on each open, so the one popup can serve buying, deleting and the
        // equipped error in turn.
        buyButton.onClick.AddListener(() =>
        {
            buyButtonText.text = "...";

            StartCoroutine(CallBuy(selectedOrder.type, selectedOrder.id));

            var popupPos = popup.GetComponent<RectTransform>();
            popupPos.anchoredPosition = new Vector2(2100, 0);

            // UpdateData runs without waiting for CallBuy, so this refetch may finish before the
            // purchase; CallBuy calls it again after a 201.
            UpdateData();
        });

        // Closing only moves the popup away; nothing is sent.
        var closeButton = popup.transform.Find("Button_Close").GetComponent<Button>();
        closeButton.onClick.RemoveAllListeners();
        closeButton.onClick.AddListener(() =>
        {
            var popupPos = popup.GetComponent<RectTransform>();
            popupPos.anchoredPosition = new Vector2(2100, 0);
        });

        var rectPopup = popup.GetComponent<RectTransform>();
        rectPopup.anchoredPosition = new Vector2(0, 0);
    }

    /// <summary>
    /// Same popup flow as OpenBuyAlert, but confirming deletes selectedOrder and refreshes right
    /// away.
    /// </summary>
    public void OpenDeleteAlert(string name) {
        var popup = GameObject.Find("Confirm_Box");
        var title = popup.transform.Find("Title").GetComponent<Text>();
        title.text = i18n.__("DeleteOrderTitle").ToUpper();

        var description = popup.transform.Find("Description").GetComponent<Text>();
        description.text = i18n.__("DeleteOrder") + " \"" + i18n.__(name) + "\".";

        var deleteButton = popup.transform.Find("Button_Confirm").GetComponent<Button>();
        var deleteButtonText = popup.transform.Find("Button_Confirm").Find("Text").GetComponent<Text>();
        deleteButtonText.text = i18n.__("Delete").ToUpper();
        deleteButton.onClick.RemoveAllListeners();
        deleteButton.onClick.AddListener(() =>
        {
            deleteButtonText.text = "...";

            // UpdateData below runs without waiting for this request; CallDelete refreshes again
            // after a 200.
            StartCoroutine(CallDelete(selectedOrder.type, selectedOrder.id));

            var popupPos = popup.GetComponent<RectTransform>();
            popupPos.anchoredPosition = new Vector2(2100, 0);

            UpdateData();
        });

        var closeButton = popup.transform.Find("Button_Close").GetComponent<Button>();
        closeButton.onClick.RemoveAllListeners();
        closeButton.onClick.AddListener(() =>
        {
            var popupPos = popup.GetComponent<RectTransform>();
            popupPos.anchoredPosition = new Vector2(2100, 0);
        });

        var rectPopup = popup.GetComponent<RectTransform>();
        rectPopup.anchoredPosition = new Vector2(0, 0);
    }

    /// <summary>
    /// Reuses the confirm popup as an error notice; its confirm button is relabelled Close, and
    /// both buttons only hide it.
    /// </summary>
    public void OpenEquipedAlert() {
        var popup = GameObject.Find("Confirm_Box");
        var title = popup.transform.Find("Title").GetComponent<Text>();
        title.text = i18n.__("Error").ToUpper();

        var description = popup.transform.Find("Description").GetComponent<Text>();
        description.text = i18n.__("EquipedSell");

        var confirmButton = popup.transform.Find("Button_Confirm").GetComponent<Button>();
        var confirmButtonText = popup.transform.Find("Button_Confirm").Find("Text").GetComponent<Text>();
        confirmButtonText.text = i18n.__("Close");
        confirmButton.onClick.RemoveAllListeners();
        confirmButton.onClick.AddListener(() =>
        {
            confirmButtonText.text = "...";

            var popupPos = popup.GetComponent<RectTransform>();
            popupPos.anchoredPosition = new Vector2(2100, 0);
        });

        var closeButton = popup.transform.Find("Button_Close").GetComponent<Button>();
        closeButton.onClick.RemoveAllListeners();
        closeButton.onClick.AddListener(() =>
        {
            var popupPos = popup.GetComponent<RectTransform>();
            popupPos.anchoredPosition = new Vector2(2100, 0);
        });

        var rectPopup = popup.GetComponent<RectTransform>();
        rectPopup.anchoredPosition = new Vector2(0, 0);
    }

    /// <summary>
    /// first is static and survives the scene load, so it is reset to let the next visit
    /// auto-select a card.
    /// </summary>
    public void GoBack()
    {
        first = true;
        SceneManager.LoadScene("MainMenu");
    }

    /// <summary>
    /// Posts an empty JSON object to the order's buy endpoint. A 201 refreshes the user, reloads
    /// the screen and shows success; 403 reports missing funds; any other status shows a generic
    /// error.
    /// </summary>
    public IEnumerator CallBuy(string type, string orderId)
    {
        DalnolinHttp dalnolinHttp = new DalnolinHttp(new Http(), null);
        Dictionary<string, string> data = new Dictionary<string, string>();
        Params paramaters = new Params();

        yield return dalnolinHttp.Post(paramaters.ApiUrl + "/market/" + orderId + "/buy", Http.DictionaryToJson(data));
        
        if (dalnolinHttp.response.StatusCode == 201)
        {
            // The user is refreshed first so that UpdateData reads the new balance and inventory
            // from storage.
            yield return RefreshUser();
            UpdateData();
                   
            PopupConfirm.Show(i18n.__("Success"), i18n.__("OrderComplete"));
            yield break;
        }

        if (dalnolinHttp.response.StatusCode == 403)
        {
            PopupConfirm.Show(i18n.__("Error"), i18n.__("NotEnoughFunds"));
            yield break;
        }

        PopupConfirm.Show(i18n.__("Error"), i18n.__("InternalError"));
        yield break;
    }
    
    /// <summary>
    /// Sends DELETE for the order; 200 refreshes and confirms, 404 and 403 get their own messages,
    /// and anything else shows a generic error.
    /// </summary>
    public IEnumerator CallDelete(string type, string orderId)
    {
        DalnolinHttp dalnolinHttp = new DalnolinHttp(new Http(), null);
        Params paramaters = new Params();

        yield return dalnolinHttp.Delete(paramaters.ApiUrl + "/market/" + orderId);

        if (dalnolinHttp.response.StatusCode == 200)
        {
            yield return RefreshUser();
            UpdateData();
            
            PopupConfirm.Show(i18n.__("Success"), i18n.__("CancelledSell"));
            yield break;
        }

        if (dalnolinHttp.response.StatusCode == 404)
        {
            PopupConfirm.Show(i18n.__("Error"), i18n.__("NotFound"));
            yield break;
        }

        if (dalnolinHttp.response.StatusCode == 403)
        {
            PopupConfirm.Show(i18n.__("Error"), i18n.__("NotOwener"));
            yield break;
        }

        PopupConfirm.Show(i18n.__("Error"), i18n.__("InternalError"));
        yield break;
    }

    /// <summary>
    /// sellPrice is already in fragments: an entered 1.5 arrives here as 150000000.
    /// </summary>
    public IEnumerator CallSell(string objectId, string type, double sellPrice)
    {
        DalnolinHttp dalnolinHttp = new DalnolinHttp(new Http(), null);

        JObject json = new JObject();
        json.Add(new JProperty("objectId", objectId));
        json.Add(new JProperty("type", type));
        json.Add(new JProperty("sellPrice", sellPrice));
        
        Params paramaters = new Params();

        yield return dalnolinHttp.Post(paramaters.ApiUrl + "/market", json.ToString());

        // 201 means published; the user is refreshed before UpdateData so the listing reflects the
        // sale, and 403 is reported with the equipped-item message.
        if (dalnolinHttp.response.StatusCode == 201)
        {
            yield return RefreshUser();
            UpdateData();
            
            PopupConfirm.Show(i18n.__("Success"), i18n.__("OrderPublish"));
            yield break;
        }

        if (dalnolinHttp.response.StatusCode == 403)
        {
            PopupConfirm.Show(i18n.__("Error"), i18n.__("EquipedSell"));
            yield break;
        }

        PopupConfirm.Show(i18n.__("Error"), i18n.__("InternalError"));
        yield break;
    }

    /// <summary>
    /// Writes the fetched user to storage on 200 and leaves the stored copy unchanged otherwise; it
    /// does not touch the User field, so callers run UpdateData afterwards.
    /// </summary>
    IEnumerator RefreshUser()
    {        
        DalnolinHttp request = new DalnolinHttp(new Http(), null);
        Params parameters = new Params();

        // Get User
        yield return request.Get(parameters.ApiUrl + "/users");

        // Verify connection
        if (request.response.StatusCode == 200) {
            UserStorage.SaveUserInfo(request.response.Body);
        }
    }

    /// <summary>
    /// Hides the backdrop and parks the price popup off-screen at (4000,0).
    /// </summary>
    public void ClosePlacePricePopUp() {
        Opacity.SetActive(false);
        RectTransform popupPos = PlaceBuyPrice.GetComponent<RectTransform>();
        popupPos.anchoredPosition = new Vector2(4000, 0);
    }

    /// <summary>
    /// The sell listener is built on each open, and the amount resets to "0" so a previous entry
    /// does not carry over.
    /// </summary>
    public void OpenPlacePricePopUp() {
        UnityAction setAuctionValue = () =>
        {
            Text inputPriceDalnolin = PlaceBuyPrice.transform.Find("Placing_Bet_Container").Find("Fragment_Amount").GetComponent<Text>();
            // The entered amount is in whole units and is multiplied by 10^8: "1.5" becomes
            // 150000000 fragments.
            double fragmentsValue = double.Parse(inputPriceDalnolin.text) * Math.Pow(10, 8);

            Text texto = PlaceBuyPrice.transform.Find("Placing_Bet_Container").Find("Button_Place_Price").Find("Text").GetComponent<Text>();
            texto.text = "...";

            // Sell using selectedOrder data
            StartCoroutine(CallSell(selectedOrder.objectId, selectedOrder.type, fragmentsValue));
            // These start together, and SetUserObjects runs at once from the current User, so the
            // list shown does not wait for the sale to finish.
            StartCoroutine(RefreshUser());
            SetUserObjects();
            ClosePlacePricePopUp();
        };

        // Removing the old listener keeps one click from submitting several sell orders.
        PlacePriceButton.GetComponent<Button>().onClick.RemoveAllListeners();
        PlacePriceButton.GetComponent<Button>().onClick.AddListener(setAuctionValue);

        Opacity.SetActive(true);
        PlaceBuyPrice.transform.Find("Placing_Bet_Container").Find("Fragment_Amount").GetComponent<Text>().text = "0";
        PlaceBuyPrice.transform.Find("Placing_Bet_Container").Find("Title").GetComponent<Text>().text = i18n.__("PlacePrice");
        PlaceBuyPrice.transform.Find("Placing_Bet_Container").Find("Description").GetComponent<Text>().text = i18n.__("PlacePriceDesc");
        PlaceBuyPrice.transform.Find("Placing_Bet_Container").Find("Button_Place_Price").Find("Text").GetComponent<Text>().text = i18n.__("Sell");

        RectTransform popupPos = PlaceBuyPrice.GetComponent<RectTransform>();
        popupPos.anchoredPosition = new Vector2(0, 0);
    }

    /// <summary>
    /// Each step button parses the amount, adjusts it, clamps it to the range 0 to 999999 and
    /// writes it back with one decimal.
    /// </summary>
    public void IncreaseDalnolinAmountInOne() {
        Text inputAmountDalnolin = PlaceBuyPrice.transform.Find("Placing_Bet_Container").Find("Fragment_Amount").GetComponent<Text>();
        double inputAmount = double.Parse(inputAmountDalnolin.text) + 1.0;
        // Example: "999998.5" plus 1 is 999999.5, which is written as "999999".
        inputAmountDalnolin.text = inputAmount >= 999999 ? "999999" : inputAmount.ToString("F1");
    }

    public void DecreaseDalnolinAmountInOne() {
        Text inputAmountDalnolin = PlaceBuyPrice.transform.Find("Placing_Bet_Container").Find("Fragment_Amount").GetComponent<Text>();
        double inputAmount = double.Parse(inputAmountDalnolin.text) - 1.0;
        // Example: "0.5" minus 1 is -0.5, which is written as "0".
        inputAmountDalnolin.text = inputAmount <= 0 ? "0" : inputAmount.ToString("F1");
    }

    /// <summary>
    /// Example: "2.3" plus 0.1 gives 2.4, written as "2.4".
    /// </summary>
    public void IncreaseDalnolinAmountInOneDecimal() {
        Text inputAmountDalnolin = PlaceBuyPrice.transform.Find("Placing_Bet_Container").Find("Fragment_Amount").GetComponent<Text>();
        double inputAmount = double.Parse(inputAmountDalnolin.text) + 0.1;
        inputAmountDalnolin.text = inputAmount >= 999999 ? "999999" : inputAmount.ToString("F1");
    }

    /// <summary>
    /// Example: "0.1" minus 0.1 is at or near zero, and any result at or below zero is written as
    /// "0".
    /// </summary>
    public void DecreaseDalnolinAmountInOneDecimal() {
        Text inputAmountDalnolin = PlaceBuyPrice.transform.Find("Placing_Bet_Container").Find("Fragment_Amount").GetComponent<Text>();
        double inputAmount = double.Parse(inputAmountDalnolin.text) - 0.1;
        inputAmountDalnolin.text = inputAmount <= 0 ? "0" : inputAmount.ToString("F1");
    }

    /// <summary>
    /// Example: "3.0" halves to 1.5, written as "1.5"; only an amount of 0 reaches the clamp here.
    /// </summary>
    public void DivideDalnolinAmountByTwo() {
        Text inputAmountDalnolin = PlaceBuyPrice.transform.Find("Placing_Bet_Container").Find("Fragment_Amount").GetComponent<Text>();
        double inputAmount = double.Parse(inputAmountDalnolin.text) / 2.0;
        inputAmountDalnolin.text = inputAmount <= 0 ? "0" : inputAmount.ToString("F1");
    }

    /// <summary>
    /// Example: "600000" doubles to 1200000, which is clamped to "999999".
    /// </summary>
    public void MultiplyDalnolinAmountByTwo() {
        Text inputAmountDalnolin = PlaceBuyPrice.transform.Find("Placing_Bet_Container").Find("Fragment_Amount").GetComponent<Text>();
        double inputAmount = double.Parse(inputAmountDalnolin.text) * 2.0;
        inputAmountDalnolin.text = inputAmount <= 0 ? "0" : inputAmount >= 999999 ? "999999" : inputAmount.ToString("F1");
    }

    /// <summary>
    /// Reads the user straight from storage rather than the User field, which UpdateData sets
    /// later. Each entry in a character's equipped list adds one, so two characters holding the
    /// same item give a total of 2.
    /// </summary>
    private void initializeTotalEquipped()
    {
        foreach (Character character in UserStorage.RetrieveUserInfo().characters) {
            foreach (Item item in character.items)
            {
                if (itemTotalEquipped.ContainsKey(item))
                {
                    itemTotalEquipped[item]++;
                }
                else
                {
                    itemTotalEquipped[item] = 1;
                }
            }

            foreach (Ability ability in character.abilities)
            {
                if (abilityTotalEquipped.ContainsKey(ability))
                {
                    abilityTotalEquipped[ability]++;
                }
                else
                {
                    abilityTotalEquipped[ability] = 1;
                }
            }
        }
    }
}
