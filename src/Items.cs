/*
 * Runs an inventory screen where a character's weapons and pocket items are listed in a grid,
 * inspected, equipped, unequipped and sold. Start reads the stored user, picks the shown
 * character, builds the equipped-by-type map and the per-id copy counts, wires the class filter
 * checkbox and lists the last section. GetAllItemsByType rebuilds the grid from user.items, and
 * each cell opens ShowDetails or ShowPocketDetails, whose buttons change equippedItems and relist
 * the grid. Equipment changes go out through NotifyNewItems and sales through CallSell; after a
 * successful request the user is fetched again and saved to storage, and CallSell re-runs Start
 * whatever the outcome.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json.Linq;
using System;
using UnityEngine.SceneManagement;
using Dalnolin.Data;
using Dalnolin.Utils;
using UnityEngine.UI;
using Dalnolin.Params;
using Dalnolin.Http;
using System.Text.RegularExpressions;
using Http = Dalnolin.Http.Http;
using Mgl;


public class Items : MonoBehaviour {
    public GameObject PanelItem;
    public GameObject PanelItemSoon;
    public GameObject WeaponSection;
    public GameObject PocketSection;
    public GameObject grid;
    public GameObject PanelItemDetail;
    public GameObject PanelPocketDetail;
    public Text gridTitle;
    public Button itemEquipButton;
    public Button itemSellButton;
    public Image itemImage;
    private User user;
    private I18n i18n;
    private Character character;
    private Vector2 gridPosition;
    /// <summary>
    /// Equipped items of the shown character, keyed by item type, so each type holds at most one
    /// item; equipping replaces the entry and unequipping removes it.
    /// </summary>
    private Dictionary<string, Item> equippedItems = new Dictionary<string, Item>();
    /// <summary>
    /// Number of copies the user owns of each item id, counted over user.items in Start.
    /// </summary>
    private Dictionary<string, int> itemCount = new Dictionary<string, int>();
    /// <summary>
    /// For each owned item, how many copies of its id are equipped on the user's other characters;
    /// subtracted from itemCount it gives the copies free for this character.
    /// </summary>
    private Dictionary<Item, int> otherCharItems = new Dictionary<Item, int>();
    /// <summary>
    /// Check mark object whose active state is the class filter flag read by GetAllItemsByType.
    /// </summary>
    private GameObject activeCheckbox;
    /// <summary>
    /// Items added to the grid in the current listing, used to skip repeats.
    /// </summary>
    private List<Item> listedItems = new List<Item>();
    /// <summary>
    /// Section listed last; Start and the checkbox relist it, so a re-run of Start after a sale
    /// stays on the same section.
    /// </summary>
    private string lastType = "WEAPON";
    /// <summary>
    /// When false, the next listing does not open its first item's details and the flag goes back
    /// to true; equip handlers clear it so the detail panel stays on the item just changed.
    /// </summary>
    private bool LoadDetails = true;

    // Start is called before the first frame update
    public void Start() {
        // Defaults to the weapon detail panel until a listing opens one.
        this.PanelItemDetail.SetActive(true);
        this.PanelPocketDetail.SetActive(false);
        this.i18n = I18n.Instance;

        UserStorage service = new UserStorage();
        this.user = service.RetrieveUserInfo();

        // Captured once so each listing can put the grid back at this position.
        this.gridPosition = this.grid.transform.position;

        // A character id left in CharacterIDHolder wins over the user's stored one; the loop keeps
        // the first character whose id matches.
        string characterId = CharacterIDHolder.id;
        if(characterId == null){ characterId = this.user.characterId; }
        foreach (var character in this.user.characters){
            if(character.id == characterId){
                this.character = character;
                break;
            }
        }

        // Dictionary.Add throws on a repeated key, so the character's equipped items must all have
        // distinct types.
        this.equippedItems = new Dictionary<string, Item>();
        foreach (var item in this.character.items){
            this.equippedItems.Add(item.type, item);
        }


        //Count how many instances each item has
        this.itemCount = new Dictionary<string, int>();
        // Example: user.items with ids A, A, B gives itemCount A=2 and B=1.
        foreach(var item in user.items){
            if(itemCount.ContainsKey(item.id)){
                itemCount[item.id]++;
            }
            else{
                itemCount[item.id] = 1;
            }
            
            if(otherCharItems.ContainsKey(item)){
                otherCharItems[item] = 0;
            }
            // Computed for each owned entry, so entries sharing an id all get the same count of
            // copies equipped elsewhere.
            this.otherCharItems[item] = this.CountInOtherCharacters(item);
        }


        var checkboxObj = GameObject.Find("CheckboxActive");
        // The first child's object is the visible check mark, and its active state is the filter
        // flag.
        this.activeCheckbox = checkboxObj.transform.GetChild(0).GetComponent<Image>().gameObject;
        // The label names the shown character's class through GetClassName, with both parts
        // translated.
        checkboxObj.transform.GetChild(1).GetComponent<Text>().text = i18n.__("Only for") + " " + i18n.__(this.GetClassName(this.character.classId));

        // Start can run again after a sale, so old listeners are removed first, leaving one
        // handler on the checkbox.
        checkboxObj.GetComponent<Button>().onClick.RemoveAllListeners();
        // Toggles the filter and relists the current section; a pocket relist still passes through
        // canChangeSection.
        checkboxObj.GetComponent<Button>().onClick.AddListener(() => {
            this.activeCheckbox.SetActive(!this.activeCheckbox.activeSelf);
            switch(this.lastType){
                case "POCKET":
                    this.GetPockets();
                    break;
                case "WEAPON":
                default:
                    this.GetWeapons();
                    break;
            }
        });

        // lastType starts as WEAPON, so the first view lists weapons.
        switch(this.lastType){
            case "POCKET":
                this.GetPockets();
                break;
            case "WEAPON":
            default:
                this.GetWeapons();
                break;
        }

    }

    /// <summary>
    /// Counts how many times an item id is equipped on characters other than the one shown, the
    /// character selected in Start.
    /// </summary>
    private int CountInOtherCharacters(Item item){
        int result = 0;

        // Example: two other characters each equipping an item with id A gives 2 for A.
        foreach(Character character in this.user.characters){
            // The character compared here is the one selected in Start.
            if(this.character.id != character.id){
                foreach(Item itemAux in character.items){
                    if(itemAux.id == item.id){
                        result ++;
                    }
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Clears the grid, adds one cell per matching item in user.items order, marks the equipped
    /// one, shows a free/owned badge, pads with placeholders to twelve cells and highlights the
    /// section tab. The first listed item opens its details unless LoadDetails was cleared.
    /// </summary>
    public void GetAllItemsByType(String type){
        Vector3 setScaleGrid = new Vector3(1, 1, 1);
        // Both tab highlights are cleared here; only the one for this type is switched on at the
        // end.
        this.WeaponSection.transform.Find("Selected").gameObject.SetActive(false);
        this.PocketSection.transform.Find("Selected").gameObject.SetActive(false);

        //Destroy all childs grid
        foreach (Transform child in grid.transform) {
            // Destroy takes effect at the end of the frame, so the old cells are gone before a
            // later click handler walks the grid children.
            Destroy(child.gameObject);
        }
        int count = 0;

        bool isFirstItem = true;
        this.listedItems = new List<Item>();
        // Stored so the checkbox and a later Start relist this same section.
        this.lastType = type;
        foreach(var item in this.user.items){
            if(item.type == type){

                // With the filter on, items tied to another class are skipped; items with no class
                // id are shown to every class.
                if(this.activeCheckbox.activeSelf && item.characterClassId != null){
                    if(item.characterClassId != this.character.classId){
                        continue;
                    }
                }

                // An item already in this listing is not added a second time.
                if(this.listedItems.Contains(item)){
                    continue;
                }

                this.listedItems.Add(item);

                // Instantiated without a parent at this object's position; it is moved under the
                // grid and rescaled below.
                var panelClassClone = Instantiate(this.PanelItem, transform.position, Quaternion.identity);

                // The handler captures this item and this cell: it clears every Active mark in the
                // grid, marks its own cell and opens the detail panel for the type. If LoadDetails
                // is false it only resets the flag.
                UnityEngine.Events.UnityAction buttonAction = () => {
                    if (this.LoadDetails) {
                        // Hide active boxes
                        foreach (Transform child in grid.transform) {
                            if (child.Find("Active") != null) {
                                child.Find("Active").gameObject.SetActive(false);
                            }
                        }

                        // Activate box
                        panelClassClone.transform.Find("Active").gameObject.SetActive(true);

                        if (item.type == "POCKET") {
                            this.ShowPocketDetails(item);
                        }
                        else {
                            this.ShowDetails(item);
                        }
                    }
                    else {
                        this.LoadDetails = true;
                    }
                };

                // Only the first item in the listing is opened automatically; when LoadDetails is
                // false this consumes the flag instead, so the next listing opens its first item
                // again.
                if (isFirstItem) {
                    isFirstItem = false;

                    if (this.LoadDetails) {
                        panelClassClone.transform.Find("Active").gameObject.SetActive(true);

                        if (item.type == "POCKET") {
                            this.ShowPocketDetails(item);
                        }
                        else {
                            this.ShowDetails(item);
                        }
                    }
                    else {
                        this.LoadDetails = true;
                    }
                }

                panelClassClone.GetComponent<Button>().onClick.AddListener(buttonAction);
                // Sprites are loaded from Resources by item name; pocket items use the On sprite
                // in their artifact folder instead.
                Sprite itemSprite = Resources.Load<Sprite>("Items/" + item.name);
                if(item.type == "POCKET"){
                    itemSprite = Resources.Load<Sprite>("Items/Artifacts/" + item.name + "/On");
                }

                int currentCharacterAmount = 0;
                // The Selected mark shows only on the cell whose id matches the equipped item of
                // that type, and that copy also counts as used here for the badge.
                if(this.equippedItems.ContainsKey(item.type) && this.equippedItems[item.type].id == item.id){
                    panelClassClone.transform.Find("Selected").gameObject.SetActive(true);
                    currentCharacterAmount = 1;
                }
                else{
                    panelClassClone.transform.Find("Selected").gameObject.SetActive(false);
                }

                //Count image controll
                panelClassClone.transform.Find("Badge").gameObject.SetActive(false);
                // The badge appears only when more than one copy of this id is owned.
                if(this.itemCount[item.id] > 1){
                    //Mostra a quantidade dessa imagem
                    panelClassClone.transform.Find("Badge").gameObject.SetActive(true);
                    // currentCharacterAmount adds the copy equipped on this character to the copies
                    // used elsewhere. Example: 3 owned, 1 on another character, 1 equipped here
                    // shows "1/3".
                    int usedThis = this.otherCharItems[item] + currentCharacterAmount;
                    panelClassClone.transform.Find("Badge").Find("Number").GetComponent<Text>().text = (this.itemCount[item.id] - usedThis) + "/" + this.itemCount[item.id];
                }

                panelClassClone.transform.Find("Image").GetComponent<Image>().sprite = itemSprite;

                panelClassClone.transform.SetParent(grid.transform);
                // SetParent keeps the world transform by default, so the scale is set back to one
                // in the grid's space.
                panelClassClone.transform.localScale = setScaleGrid; //Reset object scale = grid scale

                count++;
            }
        }
        //Adiciona no grid um prefit de em breve, para inserir os itens que faltam (max 12 itens por lista)
        for (int i = count; i < 12; i++) {
            var panelClassClone = Instantiate(this.PanelItemSoon, transform.position, Quaternion.identity);
            panelClassClone.transform.SetParent(grid.transform);
            panelClassClone.transform.localScale = setScaleGrid; //Reset object scale = grid scale
        }

        // A type other than WEAPON or POCKET leaves both tabs unhighlighted.
        switch(type){
            case "WEAPON":
                this.WeaponSection.transform.Find("Selected").gameObject.SetActive(true);
                break;
            case "POCKET":
                this.PocketSection.transform.Find("Selected").gameObject.SetActive(true);
                break;
        }
    }

    /// <summary>
    /// Blocks leaving the weapon list while no weapon is equipped; the check compares the grid
    /// title, which GetWeapons sets, so it applies only while the weapon list is shown.
    /// </summary>
    private bool canChangeSection(){
        if(this.gridTitle.text == this.i18n.__("Weapons") && !this.equippedItems.ContainsKey("WEAPON")){
            PopupConfirm.Show(this.i18n.__("Alert"), this.i18n.__("MustHaveWeapon"));
            return false;
        }

        return true;
    }

    public void GetWeapons(){
        this.GetAllItemsByType("WEAPON");
        // Put back after listing, so a new list starts from the position captured in Start.
        this.grid.transform.position = this.gridPosition;
        this.gridTitle.text = this.i18n.__("Weapons");
    }

    public void GetPockets(){
        // When refused, a popup is shown and the view stays as it was.
        if(!this.canChangeSection()){ return; }

        this.GetAllItemsByType("POCKET");
        this.grid.transform.position = this.gridPosition;
        this.gridTitle.text = this.i18n.__("Pocket");
    }

    /// <summary>
    /// Fills the weapon detail panel and rebinds its equip and sell buttons to this item; grid
    /// cells call it for non-pocket items.
    /// </summary>
    public void ShowDetails(Item item){

        this.PanelItemDetail.SetActive(true);
        this.PanelPocketDetail.SetActive(false);

        var itemContent = this.PanelItemDetail.transform.Find("Panel_Content");

        // Preenche as informações do item na tela de detalhes
        itemContent.Find("Item_Name").GetComponent<Text>().text = i18n.__(item.name).ToUpper();

        // Preenche as informações de classe na tela de detalhes
        itemContent.Find("Class_Name").GetComponent<Text>().text = i18n.__(this.GetClassName(item.characterClassId)).ToUpper();

        // Life and energy get a plus sign; the level row stays hidden unless the required level is
        // above zero.
        itemContent.Find("Health").Find("Health_Text").GetComponent<Text>().text = "+" + item.life.ToString() + " " + i18n.__("OfLife").ToUpper();
        itemContent.Find("Energy").Find("Energy_Text").GetComponent<Text>().text = "+" + item.energy.ToString() + " " + i18n.__("OfEnergy").ToUpper();
        itemContent.Find("Level").gameObject.SetActive(false);
        if(item.requiredLevel > 0){
            itemContent.Find("Level").gameObject.SetActive(true);
            itemContent.Find("Level").Find("Level_Text").GetComponent<Text>().text = i18n.__("MinLevel").ToUpper() + " " + item.requiredLevel.ToString();
        }

        // The description is looked up under the item name followed by "Description".
        itemContent.Find("Item_Description").GetComponent<Text>().text = i18n.__(item.name + "Description").ToUpper() + ".";

        // Botão de equipar/desequipar o item
        Button equipButton = itemContent.Find("Button_Equip_Item").GetComponent<Button>();
        // The panel is reused for every item, so old listeners are cleared and only this item's
        // handler stays bound.
        equipButton.onClick.RemoveAllListeners();
        equipButton.onClick.AddListener(() => {
            bool saveItems = true;

            // Free copies are owned copies minus those equipped elsewhere. Example: 2 owned and 2
            // on other characters gives 0, so the click is refused before any equip or unequip.
            var available = itemCount[item.id] - this.otherCharItems[item];

            if(available < 1){
            //User will not remove from other char
                PopupConfirm.Show(this.i18n.__("Alert"), i18n.__("ItemUsedInOtherChar"));
                return;
            }
            else if (this.equippedItems.ContainsKey(item.type) && (this.equippedItems[item.type].id == item.id)){
                this.equippedItems.Remove(item.type);
                equipButton.transform.GetChild(0).GetComponent<Text>().text = i18n.__("Equip").ToUpper();
                if(item.type == "WEAPON"){ saveItems = false; } //Wait for user to select another weapon
            } else {
                // Equipping needs the item to have no class or the character's class, and a
                // character level at least the required level; otherwise a popup is shown and
                // nothing changes.
                if(item.characterClassId != null && item.characterClassId != this.character.classId){
                    PopupConfirm.Show(this.i18n.__("Alert"), i18n.__("ItemIncompatible") + ".");
                    return;
                }

                if(item.requiredLevel > this.character.exp.level){
                    PopupConfirm.Show(this.i18n.__("Alert"), i18n.__("ItemRequiredLevel") + ".");
                    return;
                }

                // Replaces any item of the same type that was equipped before.
                this.equippedItems[item.type] = item;
                equipButton.transform.GetChild(0).GetComponent<Text>().text = i18n.__("Unequip").ToUpper();
            }

            if(saveItems){
                // The coroutine runs up to its first yield right away, so the request body is
                // built from equippedItems as just changed.
                this.StartCoroutine(this.NotifyNewItems());
            }
            this.LoadDetails = false; // Dont open first item inside list
            // Relisting the same type refreshes the Selected marks and badges without replacing
            // this panel.
            this.GetAllItemsByType(item.type);
        });
        // Sets the label for the current state when the panel opens; the click handler updates it
        // afterwards.
        if (this.equippedItems.ContainsKey(item.type) && (this.equippedItems[item.type].id == item.id)){
            equipButton.transform.GetChild(0).GetComponent<Text>().text = i18n.__("Unequip").ToUpper();
        } else {
            equipButton.transform.GetChild(0).GetComponent<Text>().text = i18n.__("Equip").ToUpper();
        }

        // Action Sell Item
        Button sellButton = itemContent.Find("Button_Sell_Item").GetComponent<Button>();
        sellButton.transform.Find("Text").GetComponent<Text>().text = this.i18n.__("Sell").ToUpper();
        sellButton.onClick.RemoveAllListeners();
        // Items of rarity zero cannot be sold: the button is disabled and no handler is bound.
        if (item.rarity == 0)
        {
            sellButton.gameObject.GetComponent<Button>().interactable = false;
        }else{
            sellButton.gameObject.GetComponent<Button>().interactable = true;
            sellButton.onClick.AddListener(() => {
                this.CallPopupSellItem(item);
            });
        }

        //Load item image
        itemImage.overrideSprite = Resources.Load<Sprite>("Items/" + item.name);
    }

    /// <summary>
    /// Pocket counterpart of ShowDetails that also shows the activation cost and the passive and
    /// active stats from PocketItemUtils data found by item name.
    /// </summary>
    public void ShowPocketDetails(Item item){
        this.PanelItemDetail.SetActive(false);
        this.PanelPocketDetail.SetActive(true);

        var itemData = PocketItemUtils.GetByName(item.name);

        var itemContent = this.PanelPocketDetail.transform.Find("Panel_Content");

        // Preenche as informações do item na tela de detalhes
        itemContent.Find("Item_Name").GetComponent<Text>().text = i18n.__(item.name).ToUpper();

        // Preenche as informações de classe na tela de detalhes
        itemContent.Find("Class_Name").GetComponent<Text>().text = i18n.__(this.GetClassName(item.characterClassId)).ToUpper();

        itemContent.Find("Health").Find("Health_Text").GetComponent<Text>().text = "+" + item.life.ToString() + " " + i18n.__("OfLife").ToUpper();
        itemContent.Find("Energy").Find("Energy_Text").GetComponent<Text>().text = "+" + item.energy.ToString() + " " + i18n.__("OfEnergy").ToUpper();
        itemContent.Find("Level").gameObject.SetActive(false);
        // The activation cost comes from the active stats of the pocket data.
        itemContent.Find("Cost").Find("Text").GetComponent<Text>().text = i18n.__("Consume").ToUpper() + " " + itemData.active.cost + " " + i18n.__("OfEnergy").ToUpper() + " " + i18n.__("WhenActivating").ToUpper();
        if(item.requiredLevel > 0){
            itemContent.Find("Level").gameObject.SetActive(true);
            itemContent.Find("Level").Find("Level_Text").GetComponent<Text>().text = i18n.__("MinLevel").ToUpper() + " " + item.requiredLevel.ToString();
        }

        //Artifact details
        var passiveDetails = itemContent.Find("Passive");
        passiveDetails.Find("Health").Find("Text").GetComponent<Text>().text = "+" + itemData.passive.life + " " + i18n.__("OfLife").ToUpper();
        passiveDetails.Find("Energy").Find("Text").GetComponent<Text>().text = "+" + itemData.passive.energy + " " + i18n.__("OfEnergy").ToUpper();
        passiveDetails.Find("Damage").Find("Text").GetComponent<Text>().text = "+" + itemData.passive.damage + " " + i18n.__("OfDamage").ToUpper();

        var activeDetails = itemContent.Find("Active");
        activeDetails.Find("Health").Find("Text").GetComponent<Text>().text = "+" + itemData.active.life + " " + i18n.__("OfLife").ToUpper();
        activeDetails.Find("Energy").Find("Text").GetComponent<Text>().text = "+" + itemData.active.energy + " " + i18n.__("OfEnergy").ToUpper();
        activeDetails.Find("Damage").Find("Text").GetComponent<Text>().text = "+" + itemData.active.damage + " " + i18n.__("OfDamage").ToUpper();

        // Botão de equipar/desequipar o item
        Button equipButton = itemContent.Find("Button_Equip_Item").GetComponent<Button>();
        equipButton.onClick.RemoveAllListeners();
        // Same rules as the weapon handler, except that an unequip is saved too.
        equipButton.onClick.AddListener(() => {
            var available = itemCount[item.id] - this.otherCharItems[item];

            if(available < 1){
            //User will not remove from other char
                PopupConfirm.Show(this.i18n.__("Alert"), i18n.__("ItemUsedInOtherChar"));
                return;
            }
            else if (this.equippedItems.ContainsKey(item.type) && (this.equippedItems[item.type].id == item.id)){
                this.equippedItems.Remove(item.type);
                equipButton.transform.GetChild(0).GetComponent<Text>().text = i18n.__("Equip").ToUpper();
            } else {
                if(item.characterClassId != null && item.characterClassId != this.character.classId){
                    PopupConfirm.Show(this.i18n.__("Alert"), i18n.__("ItemIncompatible") + ".");
                    return;
                }

                if(item.requiredLevel > this.character.exp.level){
                    PopupConfirm.Show(this.i18n.__("Alert"), i18n.__("ItemRequiredLevel") + ".");
                    return;
                }

                this.equippedItems[item.type] = item;
                equipButton.transform.GetChild(0).GetComponent<Text>().text = i18n.__("Unequip").ToUpper();
            }
            
            this.LoadDetails = false; // Dont open first item inside list
            this.StartCoroutine(this.NotifyNewItems());
            this.GetAllItemsByType(item.type);
        });
        if (this.equippedItems.ContainsKey(item.type) && (this.equippedItems[item.type].id == item.id)){
            equipButton.transform.GetChild(0).GetComponent<Text>().text = i18n.__("Unequip").ToUpper();
        } else {
            equipButton.transform.GetChild(0).GetComponent<Text>().text = i18n.__("Equip").ToUpper();
        }

        Button sellButton = itemContent.Find("Button_Sell_Item").GetComponent<Button>();
        sellButton.onClick.RemoveAllListeners();
        if (item.rarity == 0)
        {
            itemContent.Find("Button_Sell_Item").GetComponent<UnityEngine.UI.Button>().interactable = false;
        }else{
            itemContent.Find("Button_Sell_Item").GetComponent<UnityEngine.UI.Button>().interactable = true;
            
            sellButton.onClick.AddListener(() => {
                this.CallPopupSellItem(item);
            });
        }

        Image pocketImage = itemContent.Find("Item_Content").Find("Item_Image").GetComponent<Image>();
        // Grid cells route only pocket items here, so the artifact sprite path is the one normally
        // taken.
        if(item.type == "POCKET"){
            pocketImage.overrideSprite = Resources.Load<Sprite>("Items/Artifacts/" + item.name + "/On");
        }
        else{
            pocketImage.overrideSprite = Resources.Load<Sprite>("Items/" + item.name);
        }
    }

    /// <summary>
    /// Sends the shown character's ability ids and equipped item ids in one PUT; item ids follow
    /// the dictionary's enumeration order.
    /// </summary>
    IEnumerator NotifyNewItems(){
        DalnolinHttp dalnolinHttp = new DalnolinHttp(new Http(), null);
        UserStorage userStorage = new UserStorage();

        Params paramaters = new Params();
        JArray items = new JArray();
        JArray abilities = new JArray();

        // Abilities are resent unchanged along with the items.
        foreach(Ability abilitie in this.character.abilities){
            abilities.Add(abilitie.id);
        }

        foreach(Item itemEquip in this.equippedItems.Values) {
            items.Add(itemEquip.id);
        }

        JObject json = new JObject(new JProperty("abilities", abilities), new JProperty("items", items));
            
        // The target character is the one shown, also when Start fell back to user.characterId.
        yield return dalnolinHttp.Put(paramaters.ApiUrl + "/characters/" + this.character.id, json.ToString());
        Debug.Log(dalnolinHttp.response.Body);
        // Any status other than 200 shows an error and stops before the user fetch; equippedItems
        // keeps the local change either way.
        if(dalnolinHttp.response.StatusCode != 200) {
            PopupConfirm.Show(this.i18n.__("Error"), i18n.__("InternalError"));
            yield break;
        }
        
        // The fetched user goes only to storage; this.user and the counts in memory stay as Start
        // built them until Start runs again.
        yield return dalnolinHttp.Get(paramaters.ApiUrl + "/users");
        if(dalnolinHttp.response.StatusCode == 200) {
            userStorage.SaveUserInfo(dalnolinHttp.response.Body);
        }
    }

    /// <summary>
    /// Leaving the screen needs an equipped weapon, the same rule canChangeSection applies.
    /// </summary>
    public void GoBack(){
        if(!this.equippedItems.ContainsKey("WEAPON")){
            PopupConfirm.Show(this.i18n.__("Alert"), this.i18n.__("MustHaveWeapon"));
            return;
        }

        SceneManager.LoadScene("MainMenu");   
    }

    /// <summary>
    /// Reads the class list from storage on each call and returns the name of the first class with
    /// a matching id, or "Common" when none matches.
    /// </summary>
    public string GetClassName(string classId){
        UserStorage service = new UserStorage();
        var classes = service.RetrieveClasses();

        var className = "Common";

        foreach(var classAux in classes){
            if(classAux.id == classId){
                className = classAux.name;
                break;
            }
        }

        return className;
    }

    /// <summary>
    /// Refuses the sale when every owned copy is equipped, and otherwise opens the confirm box.
    /// </summary>
    private void CallPopupSellItem(Item item)
    {
        bool itemIsEquiped = false;
        bool itemEquipedOnCurrentChar = false;
        int currentCharacterAmount = 0;
        UserStorage service = new UserStorage();
        // The user is reloaded from storage so the equipped state reflects the last saved fetch.
        this.user = service.RetrieveUserInfo();
        // Scans all characters, the shown one included, for an equipped copy of this id.
        foreach(var character in this.user.characters)
        {
            foreach (var itemAux in character.items)
            {
                if (itemAux.id == item.id)
                {
                    itemIsEquiped = true;
                    if (character.id == this.character.id)
                    {
                        itemEquipedOnCurrentChar = true;
                        currentCharacterAmount = 1;
                    }
                }
            }
        }

        if (itemIsEquiped)
        {
            // Example: 2 owned, 1 on another character and 1 on this one gives 2 <= 2, so the sale
            // is refused; with 3 owned one copy is free and the confirm box opens.
            if(itemCount[item.id] <= (this.otherCharItems[item] + currentCharacterAmount))
            {
                if (itemEquipedOnCurrentChar)
                {
                    PopupConfirm.Show(this.i18n.__("Alert"), i18n.__("EquipedSell"));
                }
                else
                {
                    // The suffix tells that the copies in use are on other characters.
                    PopupConfirm.Show(this.i18n.__("Alert"), i18n.__("EquipedSell")  + "(" + i18n.__("OtherEquipped") + ")");
                }
            }
            else
            {
                this.OpenSellAlert(item);
            }

        }
        else
        {
            this.OpenSellAlert(item);
        }
    }

    /// <summary>
    /// Fills the shared confirm box found by name, binds its buttons to this item and shows it by
    /// moving it to the anchored origin.
    /// </summary>
    public void OpenSellAlert(Item item)
    {
        var itemName = item.name;
        var sellAmount = item.sellPrice.ToString();
        GameObject popup = GameObject.Find("Confirm_Box");
        var popupTitle = popup.transform.Find("Container").Find("Title").GetComponent<Text>();
        popupTitle.text = this.i18n.__("SellItemTitle").ToUpper();
        var popupText = popup.transform.Find("Container").Find("Description").GetComponent<Text>();
        popupText.text = this.i18n.__("Sell") + " \"" + this.i18n.__(itemName) + "\" " + this.i18n.__("for") + " " + sellAmount + " " + this.i18n.__("gold") + ".";
        var confirmButton = popup.transform.Find("Container").Find("Button_Confirm").GetComponent<Button>();
        var sellButtonText = popup.transform.Find("Container").Find("Button_Confirm").Find("Text").GetComponent<Text>();
        sellButtonText.text = this.i18n.__("Sell").ToUpper();
        // The box is reused, so old listeners are removed before binding this item.
        confirmButton.onClick.RemoveAllListeners();
        confirmButton.onClick.AddListener(() => 
            {
                // Confirming shows a placeholder label, starts the sale and moves the box aside to
                // 2100 on x, which is also how the close button hides it.
                sellButtonText.text = "...";
                StartCoroutine(this.CallSell(item));
                RectTransform alertBoxPosition = popup.GetComponent<RectTransform>();
                alertBoxPosition.anchoredPosition = new Vector2(2100.0f, 0.0f);
            });
        var closeXButton = popup.transform.Find("Container").Find("Button_Close").GetComponent<Button>();
        closeXButton.onClick.RemoveAllListeners();
        closeXButton.onClick.AddListener(() =>
        {
            RectTransform alertBoxPosition = popup.GetComponent<RectTransform>();
            alertBoxPosition.anchoredPosition = new Vector2(2100.0f, 0.0f);
        });
        RectTransform newalertBoxPosition = popup.GetComponent<RectTransform>();
        newalertBoxPosition.anchoredPosition = new Vector2(0.0f, 0.0f);
    }

    /// <summary>
    /// Posts an empty JSON body to sell one copy by id; 201 counts as success, 403 is shown as the
    /// item being equipped and any other status as an internal error.
    /// </summary>
    public IEnumerator CallSell(Item item)
    {
        DalnolinHttp dalnolinHttp = new DalnolinHttp(new Http(), null);
        JObject json = new JObject();
        Params parameters = new Params();
        yield return dalnolinHttp.Post(parameters.ApiUrl + "/items/sell/" + item.id, json.ToString());

        if (dalnolinHttp.response.StatusCode == 201)
        {
            // The user is fetched and stored before the message, so the re-run of Start below
            // counts the item as sold.
            yield return RefreshUser();
            var goldRecived = this.i18n.__("GoldRecived");
            string sellPrice = "" + item.sellPrice;
            // %0 in the translated text is replaced by the sell price; the pattern has no regex
            // special characters.
            goldRecived = Regex.Replace(goldRecived, "%0", sellPrice);
            PopupConfirm.Show(this.i18n.__("Success"), i18n.__("SellComplete") + ".\n\n" + goldRecived + ".");
        }
        else if(dalnolinHttp.response.StatusCode == 403)
        {
            PopupConfirm.Show(this.i18n.__("Error"), i18n.__("EquipedSell"));
        }
        else
        {
            PopupConfirm.Show(this.i18n.__("Error"), i18n.__("InternalError"));
        }

        // Start re-reads the user from storage and rebuilds the counts, listeners and grid for
        // every outcome, keeping lastType.
        this.Start();

        yield break;
    }

    /// <summary>
    /// Fetches the user and saves it to storage on 200; any other status leaves storage as it was.
    /// </summary>
    IEnumerator RefreshUser() {
        DalnolinHttp dalnolinHttp = new DalnolinHttp(new Http(), null);
        Params parameters = new Params();
        UserStorage service = new UserStorage();
        yield return dalnolinHttp.Get(parameters.ApiUrl + "/users");

        if(dalnolinHttp.response.StatusCode == 200) {
            service.SaveUserInfo(dalnolinHttp.response.Body);
        }
    }
}
