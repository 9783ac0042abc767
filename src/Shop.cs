/*
 * Runs the shop screen, which lists items, abilities and arks read from UserStorage and lets the
 * player buy one through the API. UpdateData loads the stored user and shop data, then calls
 * GetAllItemsByType, which clears the three grids and hides the panels. It then rebuilds one
 * section and shows its first entry in the detail panel. Clicking an entry sets the static
 * selectedId. It also opens the details, or for arks the confirm box. A confirmed purchase runs
 * CallBuy, which posts to the shop endpoint using selectedId, refreshes the stored user and calls
 * UpdateData again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Dalnolin.Data;
using Dalnolin.Http;
using Dalnolin.Params;
using Dalnolin.Utils;
using Mgl;
using UnityEngine.SceneManagement;
using UnityEngine;
using UnityEngine.UI;

public class Shop : MonoBehaviour {

  /// <summary>
  /// Static, so it outlives a reload of the scene: UpdateData reopens whichever of "ITEMS",
  /// "ABILITIES" or "ARKS" was shown last.
  /// </summary>
  public static string lastType = "ITEMS";
  /// <summary>
  /// Static and shared: LoadItems and LoadAbilities set it to the first entry, and click handlers
  /// overwrite it. CallBuy reads it to build the purchase URL, so it must hold the id of what the
  /// confirm box describes.
  /// </summary>
  public static string selectedId = null;

  public GameObject ShopArk;
  public GameObject ShopItem;
  public GameObject ShopAbility;
  public GameObject ShopArkIAP;
  public GameObject ShopArkGrid;
  public GameObject ShopItemsGrid;
  public GameObject ShopAbilitiesGrid;
  public GameObject ShopArkGridIAP;
  public GameObject PanelArks;
  public GameObject PanelItems;
  public GameObject PanelAbilities;
  public GameObject PanelItemDetails;
  public GameObject PanelPocketDetails;
  public GameObject PanelAbilityCard;
  public GameObject PanelAbilityCardBuy;
  public GameObject PanelItem;
  public GameObject PanelAbility;
  public GameObject PanelArk;
  public GameObject PanelShop;
  public GameObject GridIAP;
  public GameObject Grid;
  public Image      ItemsSection;
  public Image      AbilitiesSection;
  public Image      ArksSection;
  public Text       ItemTitle;
  public Text       Gold;
  public Text       DALNOLIN;
  public Sprite     FrameActive;
  public Sprite     FrameInactive;

  private I18n i18n;

  private List<Item> UserItems = new List<Item>();

  private List<Ability> UserAbilities = new List<Ability>();

  private Item[] ItemsArray;
  private Ability[] AbilitiesArray;
  private Ark[] ArksArray;

  private User User;

  private UserStorage UserStorage = new UserStorage();

  /// <summary>
  /// i18n has to be set before UpdateData, because the detail methods it leads to translate every
  /// label through it.
  /// </summary>
  public void Start() {
    this.i18n = I18n.Instance;
    this.ItemTitle.text   = this.i18n.__("DAILYOFFERS");
    this.UpdateData();
  }

  public void UpdateData() {
    // Every list the grids show comes from UserStorage, not from the network, so data saved by
    // another screen or by RefreshUser appears here.
    this.User = this.UserStorage.RetrieveUserInfo();

    this.ItemsArray     = this.UserStorage.RetrieveShopItems();
    this.AbilitiesArray = this.UserStorage.RetrieveShopAbilities();
    this.ArksArray      = this.UserStorage.RetrieveShopArks();
    this.Gold.text      = this.User.gold.ToString();
    // Fragments are stored as an integer count scaled by 10^8 and shown with eight decimals. For
    // example, 150000000 becomes 1.50000000.
    this.DALNOLIN.text     = (this.User.fragments / System.Math.Pow(10, 8)).ToString("F8");
    
    foreach(Item item in User.items) {
      UserItems.Add(item);
    }
    foreach(Ability item in User.abilities) {
      UserAbilities.Add(item);
    }


    // Rebuilds whichever section was open, so a refresh after a purchase keeps the player in the
    // same tab.
    this.GetAllItemsByType(lastType);
  }

  void Update() {
  }

  /// <summary>
  /// Every section is reset before the requested one is built. All frames go inactive, the children
  /// of all three grids are destroyed and all panels are hidden. The switch then turns on only the
  /// matching panel and frame.
  /// </summary>
  public void GetAllItemsByType(string type) {
    Shop.lastType = type;

    this.ItemsSection.overrideSprite   = this.FrameInactive;
    this.AbilitiesSection.overrideSprite   = this.FrameInactive;
    this.ArksSection.overrideSprite    = this.FrameInactive;

    foreach (Transform child in ShopArkGrid.transform) {
      GameObject.Destroy(child.gameObject);
    }

    foreach (Transform child in ShopItemsGrid.transform) {
      GameObject.Destroy(child.gameObject);
    }

    foreach (Transform child in ShopAbilitiesGrid.transform) {
      GameObject.Destroy(child.gameObject);
    }
    ShopArkGrid.gameObject.SetActive(false);
    PanelArks.gameObject.SetActive(false);
    PanelAbilities.gameObject.SetActive(false);
    this.PanelAbilityCard.gameObject.SetActive(false);
    this.PanelAbilityCardBuy.gameObject.SetActive(false);
    PanelItems.gameObject.SetActive(false);
    this.PanelItemDetails.gameObject.SetActive(false);
    this.PanelPocketDetails.gameObject.SetActive(false);
    // Any other string matches no case, so the screen is left with every section hidden and
    // nothing loaded.
    switch (type) {
      case "ITEMS"  :
        this.LoadItems();
        PanelItems.gameObject.SetActive(true);
        
        this.ItemsSection.overrideSprite   = this.FrameActive;
      break;
      case "ABILITIES"  :
        this.LoadAbilities();
        this.PanelAbilities.gameObject.SetActive(true);
        this.PanelAbilityCard.gameObject.SetActive(true);
        this.PanelAbilityCardBuy.gameObject.SetActive(true);
        this.AbilitiesSection.overrideSprite   = this.FrameActive;
      break;
      case "ARKS"  :
        this.LoadArks();
        this.PanelArks.gameObject.SetActive(true);
        this.ArksSection.overrideSprite    = this.FrameActive;
        this.ShopArkGrid.gameObject.SetActive(true);
      break;
    }
  }

  /// <summary>
  /// One ShopItem clone is created per shop item. The first clone is marked Active and its details
  /// are shown right away, so the detail panel never starts empty when the list has entries. An
  /// empty ItemsArray leaves the panel as it was.
  /// </summary>
  public void LoadItems() {
    Vector3 itemScale = new Vector3(1, 1, 1);
    bool selected     = true;

    foreach(Item item in ItemsArray) {
      GameObject panelClassClone = Instantiate (this.ShopItem,  transform.position, Quaternion.identity);
      if(selected) {
        Shop.selectedId = item.id;
        this.ShowItemDetails(item);
        selected = false;
        panelClassClone.transform.Find("Active").gameObject.SetActive(true);
      }

      // Clears any listeners the prefab carries, so each clone runs only the handler added next.
      panelClassClone.GetComponent<Button>().onClick.RemoveAllListeners();
      panelClassClone.GetComponent<Button>().onClick.AddListener(() => {
        Shop.selectedId = item.id;

        // Clears the Active marker on every clone in the grid, then marks the clicked one, so only
        // one entry is highlighted.
        foreach (Transform child in ShopItemsGrid.transform) {
          if (child.Find("Active") != null) {
            child.Find("Active").gameObject.SetActive(false);
          }
        }

        panelClassClone.transform.Find("Active").gameObject.SetActive(true);

        this.ShowItemDetails(item);
      });

      Sprite itemSprite;
      // Pocket items use the "On" sprite from their Artifacts folder; every other type loads its
      // sprite straight from Items by name.
      switch (item.type) {
        case "POCKET":
          itemSprite = Resources.Load<Sprite>("Items/Artifacts/" + item.name + "/On");
          break;
        default:
          itemSprite = Resources.Load<Sprite>("Items/" + item.name);
          break;
      }
      panelClassClone.transform.Find("Image").GetComponent<Image>().sprite = itemSprite;
      // SetParent keeps the world transform by default, which can change the clone's local scale
      // under the grid's layout. The scale is therefore set back to one afterwards.
      panelClassClone.transform.SetParent(ShopItemsGrid.transform);
      panelClassClone.transform.localScale = itemScale;
    }
  }

  /// <summary>
  /// Follows LoadItems: the first ability is selected and shown at once, and each clone's click
  /// selects and shows its own ability. No Active marker is set.
  /// </summary>
  public void LoadAbilities() {
    Vector3 itemScale = new Vector3(1, 1, 1);
    bool selected = true;

    foreach(Ability ability in AbilitiesArray) {
      GameObject panelClassClone = Instantiate (this.ShopAbility,  transform.position, Quaternion.identity);
      if(selected) {
        Shop.selectedId = ability.id;
        this.ShowAbilityDetails(ability);
        selected = false;
      }

      panelClassClone.GetComponent<Button>().onClick.RemoveAllListeners();
      panelClassClone.GetComponent<Button>().onClick.AddListener(() => {
        Shop.selectedId = ability.id;
        this.ShowAbilityDetails(ability);
      });

      Sprite abilitySprite = Resources.Load<Sprite>("Images/Card/Abilities/" + ability.type);
      panelClassClone.transform.Find("Image").GetComponent<Image>().sprite = abilitySprite;
      panelClassClone.transform.Find("Damage").Find("Number").GetComponent<Text>().text = ability.damage.ToString();
      // Skill is shown as a multiplier. For example, a skill of 2 reads "x2".
      panelClassClone.transform.Find("Skill").Find("Number").GetComponent<Text>().text = "x" + ability.skill.ToString();
      panelClassClone.transform.SetParent(ShopAbilitiesGrid.transform);
      panelClassClone.transform.localScale = itemScale;
    }
  }

  /// <summary>
  /// Unlike items and abilities, no ark is selected when the grid is built. selectedId changes only
  /// when an ark button is clicked, which goes straight to the confirm box instead of a detail
  /// panel.
  /// </summary>
  public void LoadArks() {
    Vector3 arkScale = new Vector3(1, 1, 1);
    foreach (Ark ark in ArksArray) {
      GameObject panelClassClone = Instantiate (this.ShopArk,  transform.position, Quaternion.identity);

      var openBuyAlert = new UnityEngine.Events.UnityAction(() =>
      {
        Shop.selectedId = ark.id;

        // The price is buyPrice scaled down by 10^8 and rounded to four decimals. For example,
        // 250000000 shows as 2.5, the same figure as the button label below.
        this.OpenBuyAlert(ark.name, Math.Round(ark.buyPrice / Math.Pow(10, 8), 4).ToString(), "arks");
      });

      panelClassClone.GetComponent<Button>().onClick.RemoveAllListeners();
      panelClassClone.GetComponent<Button>().onClick.AddListener(openBuyAlert);


      Sprite arkSprite = Resources.Load<Sprite>("Images/UI/ark_premium");
      Sprite dalnolinSprite = Resources.Load<Sprite>("Images/UI/dalnolin");

      panelClassClone.transform.Find("Image").GetComponent<Image>().sprite = arkSprite;
      panelClassClone.transform.Find("Button").Find("Text").GetComponent<Text>().text = Math.Round(ark.buyPrice / Math.Pow(10, 8), 4).ToString();
      panelClassClone.transform.SetParent(ShopArkGrid.transform);
      panelClassClone.transform.localScale = arkScale;
    }
  }
  
  /// <summary>
  /// Fills one of two detail panels and hides the other. Non-pocket items use PanelItemDetails.
  /// Pocket items use PanelPocketDetails, which adds the passive and active stats and the
  /// activation cost from PocketItemUtils. Both panels hide Equip and Sell and show only Buy.
  /// </summary>
  public void ShowItemDetails(Item item) {
    if (item.type != "POCKET") {
      this.PanelItemDetails.SetActive(true);
      this.PanelPocketDetails.SetActive(false);
      Transform content = this.PanelItemDetails.transform.Find("Panel_Content");
      content.Find("Item_Name").GetComponent<Text>().text                    = i18n.__(item.name).ToUpper();
      content.Find("Class_Name").GetComponent<Text>().text = i18n.__(this.GetClassName(item.characterClassId)).ToUpper();
      content.Find("Health").Find("Health_Text").GetComponent<Text>().text                  = "+" + item.life.ToString() + " " + i18n.__("OfLife").ToUpper();
      content.Find("Energy").Find("Energy_Text").GetComponent<Text>().text                  = "+" + item.energy.ToString() + " " + i18n.__("OfEnergy").ToUpper();
      content.Find("Level").gameObject.SetActive(false);
      // The level row stays hidden unless a minimum level above zero is set.
      if(item.requiredLevel > 0) {
        content.Find("Level").gameObject.SetActive(true);   
        content.Find("Level").Find("Level_Text").GetComponent<Text>().text = i18n.__("MinLevel").ToUpper() + " " + item.requiredLevel.ToString();
      }
      content.Find("Item_Description").GetComponent<Text>().text             = i18n.__(item.name + "Description").ToUpper() + ".";

      Image image = content.Find("Item_Content").Find("Item_Image").GetComponent<Image>();
      image.overrideSprite        = Resources.Load<Sprite>("Items/" + item.name);

      content.Find("Button_Equip_Item").gameObject.SetActive(false);
      content.Find("Button_Sell_Item").gameObject.SetActive(false);
      content.Find("Button_Buy_Item").gameObject.SetActive(true);
      content.Find("Button_Buy_Item").Find("Text").GetComponent<Text>().text = i18n.__("Buy").ToUpper();

      // The handler passes only the name and price. The purchase itself uses Shop.selectedId,
      // which the caller must already have set to this item.
      Button buyButton = content.Find("Button_Buy_Item").GetComponent<Button>();
      buyButton.onClick.RemoveAllListeners();
      buyButton.onClick.AddListener(() => {
        this.OpenBuyAlert(item.name, item.buyPrice.ToString(), "items");
      });
    } else {
      this.PanelPocketDetails.SetActive(true);                         
      this.PanelItemDetails.SetActive(false);
      // The stats for the passive, active and cost rows come from this lookup by name, not from
      // the shop item.
      PocketItem pocketItem = PocketItemUtils.GetByName(item.name);
      Transform content = this.PanelPocketDetails.transform.Find("Panel_Content");

      content.Find("Item_Name").GetComponent<Text>().text  = i18n.__(item.name).ToUpper();
      content.Find("Class_Name").GetComponent<Text>().text = i18n.__(this.GetClassName(item.characterClassId)).ToUpper();
      content.Find("Health").Find("Health_Text").GetComponent<Text>().text                  = "+" + item.life.ToString() + " " + i18n.__("OfLife").ToUpper();
      content.Find("Energy").Find("Energy_Text").GetComponent<Text>().text                  = "+" + item.energy.ToString() + " " + i18n.__("OfEnergy").ToUpper();
      content.Find("Level").gameObject.SetActive(false);
      // The activation cost is the active effect's energy cost.
      content.Find("Cost").Find("Text").GetComponent<Text>().text =  i18n.__("Consume").ToUpper() + " " + pocketItem.active.cost.ToString() + " " + i18n.__("OfEnergy").ToUpper() + " " + i18n.__("WhenActivating").ToUpper(); 
      if(item.requiredLevel > 0) {
        content.Find("Level").gameObject.SetActive(true);   
       content.Find("Level").Find("Level_Text").GetComponent<Text>().text = i18n.__("MinLevel").ToUpper() + " " + item.requiredLevel.ToString();
      }
      
      Transform passive = content.Find("Passive");
      
      passive.Find("Health").Find("Text").GetComponent<Text>().text        = "+" + pocketItem.passive.life.ToString() + " " + i18n.__("OfLife").ToUpper();  
      passive.Find("Energy").Find("Text").GetComponent<Text>().text        = "+" + pocketItem.passive.energy.ToString() + " " + i18n.__("OfEnergy").ToUpper();
      passive.Find("Damage").Find("Text").GetComponent<Text>().text        = "+" + pocketItem.passive.damage.ToString() + " " + i18n.__("OfDamage").ToUpper();

      Transform active = content.Find("Active");
      active.Find("Health").Find("Text").GetComponent<Text>().text        = "+" + pocketItem.active.life.ToString() + " " + i18n.__("OfLife").ToUpper();  
      active.Find("Energy").Find("Text").GetComponent<Text>().text        = "+" + pocketItem.active.energy.ToString() + " " + i18n.__("OfEnergy").ToUpper();
      active.Find("Damage").Find("Text").GetComponent<Text>().text        = "+" + pocketItem.active.damage.ToString() + " " + i18n.__("OfDamage").ToUpper();

      Image image = content.Find("Item_Content").Find("Item_Image").GetComponent<Image>();
      image.overrideSprite = Resources.Load<Sprite>("Items/Artifacts/" + item.name + "/On");

      content.Find("Button_Equip_Item").gameObject.SetActive(false);
      content.Find("Button_Sell_Item").gameObject.SetActive(false);
      content.Find("Button_Buy_Item").gameObject.SetActive(true);
      content.Find("Button_Buy_Item").Find("Text").GetComponent<Text>().text = i18n.__("Buy").ToUpper();

      Button buyButton = content.Find("Button_Buy_Item").GetComponent<Button>();
      buyButton.onClick.RemoveAllListeners();
      buyButton.onClick.AddListener(() => {
        this.OpenBuyAlert(item.name, item.buyPrice.ToString(), "items");
      });
    }
  }

  /// <summary>
  /// Writes straight into the single ability card panel in the scene, so each call overwrites the
  /// previous ability's text and images.
  /// </summary>
  public void ShowAbilityDetails(Ability ability) {
    GameObject cloneCard = this.PanelAbilityCard;

    cloneCard.transform.Find("Name Card Body").Find("Name Card").GetComponent<Text>().text = i18n.__(ability.name);
    cloneCard.transform.Find("Class Body").Find("Class").GetComponent<Text>().text             = this.GetClassName(ability.characterClassId).ToUpper();
    cloneCard.transform.Find("Image Body").GetComponent<Image>().overrideSprite           = Resources.Load<Sprite>("Images/Card/Abilities/" + ability.type);
    cloneCard.transform.Find("Description Body").Find("Description").GetComponent<Text>().text = AbilityUtils.GetDescription(i18n, ability);
    cloneCard.transform.Find("Damage Body").Find("Damage Number").GetComponent<Text>().text    = ability.damage.ToString();
    cloneCard.transform.Find("Skill Body").Find("Skill Number").GetComponent<Text>().text       = "x" + ability.skill.ToString();
    cloneCard.transform.Find("Cost Body").Find("Cost Number").GetComponent<Text>().text         = i18n.__("Cost") + ": " + ability.cost.ToString();
    
    // The rarity frame is loaded as "rarity_" followed by the ability's rarity value.
    cloneCard.transform.Find("Rarity Body").Find("Image").GetComponent<Image>().overrideSprite  = Resources.Load<Sprite>("Images/Card/rarity_" + ability.rarity);

    cloneCard.transform.Find("Level Body").gameObject.SetActive(false);
    if(ability.requiredLevel > 0) {
      cloneCard.transform.Find("Level Body").gameObject.SetActive(true);
      cloneCard.transform.Find("Level Body").Find("Text").GetComponent<Text>().text = i18n.__("MinLevel").ToUpper() + " " + ability.requiredLevel.ToString();
    }

    
    this.PanelAbilityCardBuy.transform.Find("Text").GetComponent<Text>().text = i18n.__("Buy").ToUpper();

    // Listeners are replaced on every call, so Buy always opens the confirm box for the ability
    // shown last.
    Button buyButton = this.PanelAbilityCardBuy.GetComponent<Button>();
    buyButton.onClick.RemoveAllListeners();
    buyButton.onClick.AddListener(() => {
      this.OpenBuyAlert(ability.name, ability.buyPrice.ToString(), "abilities");
    });
  }

  public void GetItems() {
    this.GetAllItemsByType("ITEMS");
  }

  public void GetAbilities() {
    this.GetAllItemsByType("ABILITIES");
  }

  public void GetArks() {
    this.GetAllItemsByType("ARKS");
  }

  /// <summary>
  /// Disabled first so further taps can't trigger the scene load again while it is in progress.
  /// </summary>
  public void GoBack() {
    GameObject.Find("Button_Back").GetComponent<Button>().interactable = false;
    SceneManager.LoadScene("MainMenu");
  }

  /// <summary>
  /// Returns the name of the first stored class whose id matches. If none matches, including when
  /// classId is null, it returns "Common".
  /// </summary>
  public string GetClassName(string classId) {
    UserStorage UserStorage = new UserStorage();
    Class[] ClassesArray = UserStorage.RetrieveClasses();

    string className = "Common";
    foreach(Class myClass in ClassesArray) {
      if(myClass.id == classId) {
        className = myClass.name;break;
      }
    }
    return className;
  }

  /// <summary>
  /// Fills the scene's "Confirm_Box" and shows it by moving it to anchored position 0,0. Confirm
  /// and Close both move it back to x 2100. The type string is used in the description and in
  /// CallBuy's URL path.
  /// </summary>
  public void OpenBuyAlert(string name, string price, string type) {
    GameObject popup = GameObject.Find("Confirm_Box");
    
    Text title = popup.transform.Find("Container").Find("Title").GetComponent<Text>();
    title.text = i18n.__("CompleteBuy").ToUpper();

    Text text = popup.transform.Find("Container").Find("Description").GetComponent<Text>();
    text.text = i18n.__("Buy") + " \"" + i18n.__(name) + "\" " + i18n.__("for") + " " + price + " " + i18n.__("gold") + ".";
		// Ark prices are in fragments; items and abilities are priced in gold.
		if(type == "arks") {
			text.text = i18n.__("Buy") + " \"" + i18n.__(name) + "\" " + i18n.__("for") + " " + price + " " + i18n.__("fragments") + ".";
		}


    Button buyButton = popup.transform.Find("Container").Find("Button_Confirm").GetComponent<Button>();
		Text buyButtonText = popup.transform.Find("Container").Find("Button_Confirm").Find("Text").GetComponent<Text>();
    buyButtonText.text = i18n.__("Buy").ToUpper();

    // The old handlers are removed before adding new ones, so reopening the box never fires a
    // purchase more than once. The "..." label marks the request as running.
    buyButton.onClick.RemoveAllListeners();
    buyButton.onClick.AddListener(() => {
			buyButtonText.text = "...";
      StartCoroutine(this.CallBuy(type));
      RectTransform rectTransform = popup.GetComponent<RectTransform>();
      rectTransform.anchoredPosition = new Vector2(2100, 0f);
    });

    Button closeButton = popup.transform.Find("Container").Find("Button_Close").GetComponent<Button>();
    closeButton.onClick.RemoveAllListeners();
    closeButton.onClick.AddListener(() => {
      RectTransform rectTransform = popup.GetComponent<RectTransform>();
      rectTransform.anchoredPosition = new Vector2(2100, 0f);
    });

    RectTransform rectTransform2 = popup.GetComponent<RectTransform>();
    rectTransform2.anchoredPosition = new Vector2(0f,0f);
  }

  /// <summary>
  /// Sends a POST with an empty JSON object to ApiUrl/shop/{type}/{selectedId}/buy and then shows a
  /// popup for the result. A 200 refreshes the stored user and rebuilds the screen. A 403 reports
  /// not enough funds, and any other status reports an internal error.
  /// </summary>
  public IEnumerator CallBuy(string type) {
    DalnolinHttp dalnolinHttp = new DalnolinHttp(new Http(), null);
    Dictionary<string, string> data = new Dictionary<string, string>();
    Params paramaters = new Params();

    yield return dalnolinHttp.Post(paramaters.ApiUrl + "/shop/" + type + "/" + Shop.selectedId + "/buy", Http.DictionaryToJson(data));

    if(dalnolinHttp.response.StatusCode == 200) {
      // The user refresh must finish before UpdateData, so the gold and fragment labels read the
      // stored info after the purchase.
      yield return this.RefreshUser();
      this.UpdateData();
      PopupConfirm.Show(i18n.__("Success"), i18n.__("OrderComplete"));
    } else if(dalnolinHttp.response.StatusCode == 403) {
      PopupConfirm.Show(i18n.__("Error"), i18n.__("NotEnoughFunds"));
    } else {
      PopupConfirm.Show(i18n.__("Error"), i18n.__("InternalError"));
    }
  }

  /// <summary>
  /// The stored user info is replaced only on a 200. On any other status, UpdateData still runs
  /// with the user saved before the purchase.
  /// </summary>
  private IEnumerator RefreshUser() {
    DalnolinHttp dalnolinHttp = new DalnolinHttp(new Http(), null);
    Params parameters = new Params();

    yield return dalnolinHttp.Get(parameters.ApiUrl + "/users");

    if(dalnolinHttp.response.StatusCode == 200) {
      this.UserStorage.SaveUserInfo(dalnolinHttp.response.Body);
    }
  }

  /// <summary>
  /// Upper-cases only the first character. For example, "ark" becomes "Ark". A null or empty input
  /// throws an ArgumentException instead of returning.
  /// </summary>
  public static string FirstCharToUpper(string input) {
    if (string.IsNullOrEmpty(input))
      throw new ArgumentException("ARGH!");
    char first = input.First();
    return first.ToString().ToUpper() + input.Substring(1);
  }


}
