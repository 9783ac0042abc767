/*
 * Lists the user's stored chests, opens one through the API and reveals what it held as face-down
 * ability cards. GetArks builds one panel per chest from the user info in UserStorage. Each
 * panel's Open button runs CallDalnolinOpen, which posts the open request, reloads the user and
 * the chest list, and hands the parsed content to OpenPanel. PrepareAbilitiesPanel then plays the
 * chest animation and lays out one hidden card per ability. DiscoverCard flips a card when it is
 * clicked or when OpenAll runs. totalItemsInArk and openedItems are shared across these calls, and
 * Open All is disabled once every card has been flipped.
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
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using static ClassUtils;
using static AbilityUtils;

public class Arks : MonoBehaviour
{
    public GameObject Card, PanelItem, grid, arksGrid, OpenAllButton, CloseButton, OpenShopText, Description, Title, Opacity;
    private Dalnolin.Data.User user;
    private I18n i18n;
    public Animator ArkAnimator;

    private UserStorage UserStorage = new UserStorage();
    /// <summary>
    /// Number of cards the current chest produced. CallDalnolinOpen sets it, and DiscoverCard
    /// compares openedItems against it.
    /// </summary>
    private int totalItemsInArk;
    private int openedItems = 0;

    private void Start()
    {

        i18n = I18n.Instance;
        user = UserStorage.RetrieveUserInfo();
        Title.GetComponent<Text>().text = i18n.__("Arks").ToUpper();
        OpenShopText.GetComponent<Text>().text = i18n.__("OpenShop").ToUpper();
        Description.GetComponent<Text>().supportRichText = true;
        UpdateData();
    }

    public void GetArks()
    {
        // Cards are parented into a layout grid and then forced back to unit scale, so the
        // prefab's size is kept under the grid.
        Vector3 vector3 = new Vector3(1, 1, 1);
        // The old panels are cleared first so that a rebuild after opening a chest does not leave
        // duplicates. Destroy only takes effect at the end of the frame.
        foreach (Transform child in grid.transform)
        {
            Destroy(child.gameObject);
        }

        foreach (var ark in user.arks)
        {
            GameObject panelClassClone = Instantiate(PanelItem, transform.position, Quaternion.identity);
            // The lambda captures the loop variable ark. Each panel therefore shows the details of
            // its own chest.
            UnityEngine.Events.UnityAction buttonClass = delegate { ShowDetails(ark); };
            panelClassClone.GetComponent<Button>().onClick.AddListener(buttonClass);
            Sprite sprite = Resources.Load<Sprite>($"Items/Arks/DALNOLIN/On");

            // Chests with buyWith "IAP" use the IAP artwork. Every other value falls back to the
            // DALNOLIN artwork.
            if (ark.buyWith == "IAP")
            {
                sprite = Resources.Load<Sprite>($"Items/Arks/IAP/On");
            }

            panelClassClone.transform.Find("Image").GetComponent<Image>().sprite = sprite;
            panelClassClone.transform.Find("Open")
                .GetComponent<Button>()
                .onClick.AddListener(() =>
                {
                    // The Open button is passed in so CallDalnolinOpen can disable it and show "..."
                    // while the request is in flight.
                    StartCoroutine(CallDalnolinOpen(ark.id, ark.buyWith,
                        panelClassClone.transform.Find("Open").GetComponent<Button>().gameObject));
                });
            panelClassClone.transform.Find("Open").GetChild(0).GetComponent<Text>().text =
                i18n.__("Open").ToUpper();
            panelClassClone.transform.SetParent(grid.transform);
            panelClassClone.transform.localScale = vector3;
        }
    }

    public void ShowDetails(Ark ark)
    {
        // Builds a two-line rich-text summary. For example, content with normal 4, rare 1 and type
        // "Weapons" reads "Contains <b>5 weapons</b>. At least <b>1 is rare or better</b>.", after
        // the type has been lowercased for the translation lookup. The plural phrase is used only
        // when rare is above 1.
        Description.GetComponent<Text>().text = i18n.__("Contains") + " " + "<b>" +
                                                (ark.content.normal + ark.content.rare) + " " +
                                                i18n.__(ark.type.ToLower()) + "</b>." + "\r\n" + i18n.__("At least") +
                                                " " + "<b>" + ark.content.rare + " " +
                                                (ark.content.rare > 1
                                                    ? i18n.__("are rare or better")
                                                    : i18n.__("is rare or better")) + "</b>.";
    }

    public void GoBack()
    {
        SceneManager.LoadScene("MainMenu");
    }

    public void ClosePanel()
    {
        // The panel is moved off screen rather than deactivated. GameObject.Find only returns
        // active objects, so OpenPanel could not find it again if it were hidden.
        GameObject openArkPanel = GameObject.Find("Open_Ark");
        RectTransform rt = openArkPanel.GetComponent<RectTransform>();
        rt.anchoredPosition = new Vector2(5000, 0);
    }

    public void OpenPanel(ArkContent content, string type)
    {
        // The coroutine runs on its own. The panel is moved into view straight away, and the cards
        // appear after the chest animation's waits.
        StartCoroutine(PrepareAbilitiesPanel(content.abilities, type));
        GameObject openArkPanel = GameObject.Find("Open_Ark");
        RectTransform rt = openArkPanel.GetComponent<RectTransform>();
        rt.anchoredPosition = new Vector2(0, 0);
    }

    public void OpenAll()
    {
        // Walks every card the chest produced. Only cards whose Blur is still active and clickable
        // get flipped, so cards already revealed or mid-flip are not counted twice.
        for (int i = 0; i < arksGrid.transform.childCount; i++)
        {
            var element = arksGrid.transform.GetChild(i).gameObject;

            if (element.transform.Find("Blur").gameObject.activeSelf &&
                element.transform.Find("Blur").GetComponent<Button>().interactable)
            {
                StartCoroutine(DiscoverCard(element));
            }
        }
    }

    public IEnumerator PrepareAbilitiesPanel(Ability[] abilities, string type)
    {
        // Same unit-scale reset as in GetArks, applied to cards after they are parented into
        // arksGrid.
        Vector3 vector3 = new Vector3(1, 1, 1);

        foreach (Transform arkGridItem in arksGrid.transform)
        {
            Destroy(arkGridItem.gameObject);
        }

        // The type is mapped for asset paths: "fragments" gives DALNOLIN, and anything else gives
        // IAP. It must match the folder names under Resources.
        type = type == "fragments" ? "DALNOLIN" : "IAP";
        var imgArk = ArkAnimator.GetComponent<Image>();
        // The first chest frame is shown as a still image for half a second before the animator
        // takes over.
        imgArk.sprite = Resources.Load<Sprite>($"Images/Animations/Arks/{type}/Chest_00000");
        imgArk.GetComponent<Image>().enabled = true;
        yield return new WaitForSeconds(0.5f);
        var animatorArk = ArkAnimator.GetComponent<Animator>();
        animatorArk.runtimeAnimatorController = Resources.Load<RuntimeAnimatorController>($"Animations/Arks/{type}/Controller");
        animatorArk.enabled = true;
        // PlayInFixedTime(0) restarts the controller's default state from its first frame. The 1.3
        // s wait that follows is the time allowed for the clip before the image and animator are
        // turned off again.
        animatorArk.PlayInFixedTime(0);
        yield return new WaitForSeconds(1.3f);
        imgArk.GetComponent<Image>().enabled = false;
        animatorArk.GetComponent<Animator>().enabled = false;
        // These buttons were hidden by CallDalnolinOpen and only come back after the animation has
        // finished.
        OpenAllButton.SetActive(true);
        CloseButton.SetActive(true);

        foreach (var ability in abilities)
        {
            GameObject cardClone = Instantiate(Card, transform.position, Quaternion.identity);
            cardClone.transform.Find("Name Card Body").Find("Name Card").GetComponent<Text>().text =
                i18n.__(ability.name).ToUpper();
            cardClone.transform.Find("Class Body").Find("Class").GetComponent<Text>().text =
                GetLocalizedClassName(ability.characterClassId).ToUpper();
            cardClone.transform.Find("Image Body").GetComponent<Image>().overrideSprite =
                Resources.Load<Sprite>($"Images/Card/Abilities/{ability.type}");
            cardClone.transform.Find("Rarity Body").Find("Image").GetComponent<Image>().overrideSprite =
                Resources.Load<Sprite>($"Images/Card/rarity_{ability.rarity}");
            cardClone.transform.Find("Description Body").Find("Description").GetComponent<Text>().text =
                AbilityUtils.GetDescription(i18n, ability);
            cardClone.transform.Find("Damage Body").Find("Damage Number").GetComponent<Text>().text =
                ability.damage.ToString();
            cardClone.transform.Find("Skill Body").Find("Skill Number").GetComponent<Text>().text =
                "x" + ability.skill.ToString();
            cardClone.transform.Find("Cost Body").Find("Cost Number").GetComponent<Text>().text =
                i18n.__("Cost") + ": " + ability.cost.ToString();
            // Each card starts covered by Blur, which shows only the rarity. The real face stays
            // underneath until DiscoverCard hides the Blur.
            cardClone.transform.Find("Blur").gameObject.SetActive(true);
            cardClone.transform.Find("Blur").Find("Rarity").GetComponent<Image>().overrideSprite =
                Resources.Load<Sprite>($"Images/Card/rarity_{ability.rarity}");
            var button = cardClone.transform.Find("Blur").GetComponent<Button>();
            // Existing listeners are cleared before the flip handler is added, so a click starts
            // exactly one DiscoverCard for this clone.
            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(() => StartCoroutine(DiscoverCard(cardClone)));
            cardClone.transform.SetParent(arksGrid.transform);
            cardClone.transform.localScale = vector3;
        }
    }

    private IEnumerator DiscoverCard(GameObject cardClone)
    {
        // The Blur stops taking clicks as the flip starts, so a card flips and is counted once.
        cardClone.transform.Find("Blur").GetComponent<Button>().interactable = false;
        // The first half of the flip turns the card one step per frame from 0 to 85 degrees over
        // 18 frames. The Blur is dropped near edge-on, and then 19 frames turn it from 90 back to
        // 0.
        for (int i = 0; i < 18; i++)
        {
            cardClone.transform.localRotation = Quaternion.Euler(0, i * 5, 0);
            yield return null;
        }

        cardClone.transform.Find("Blur").gameObject.SetActive(false);

        for (int i = 18; i >= 0; i--)
        {
            cardClone.transform.localRotation = Quaternion.Euler(0, i * 5, 0);
            yield return null;
        }

        // A card is counted only after its whole flip has finished. Open All therefore turns off
        // after the last card settles, and not when it is clicked.
        openedItems++;

        if (totalItemsInArk == openedItems)
        {
            OpenAllButton.GetComponent<Button>().interactable = false;
        }
    }

    public IEnumerator CallDalnolinOpen(string id, string type, GameObject openButton)
    {
        // Open All and Close stay hidden while the request and the animation run.
        // PrepareAbilitiesPanel shows them again.
        OpenAllButton.SetActive(false);
        CloseButton.SetActive(false);
        openButton.transform.Find("Text").GetComponent<Text>().text = "...";
        // Turning off the Button component blocks further clicks on this chest until the request
        // ends.
        openButton.GetComponent<Button>().enabled = false;
        var dalnolinHttp = new DalnolinHttp(new Http(), null);
        var data = new Dictionary<string, string> { };
        var paramaters = new Params();
        yield return dalnolinHttp.Post($"{paramaters.ApiUrl}/shop/arks/{id}/open", Http.DictionaryToJson(data));

        if (dalnolinHttp.response.StatusCode == 200)
        {
            // The user is reloaded before UpdateData so that the rebuilt list reflects the opened
            // chest.
            yield return RefreshUser();
            UpdateData();
            var jsonArks = JObject.Parse(dalnolinHttp.response.Body);
            ArkContent content = GameUtils.GetArkContentFromJson(jsonArks);
            // Only abilities get cards, so only they are counted towards disabling Open All.
            totalItemsInArk = content.abilities.Length;
            // Reset per chest so the count and the disabled Open All from a previous reveal do not
            // carry over.
            openedItems = 0;
            OpenAllButton.GetComponent<Button>().interactable = true;
            OpenPanel(content, type);
        }
        else
        {
            PopupConfirm.Show(i18n.__("Error"), i18n.__("InternalError"));
        }

        // The label and the button are restored after both success and failure.
        openButton.transform.Find("Text").GetComponent<Text>().text = i18n.__("Open");
        openButton.GetComponent<Button>().enabled = true;
    }

    private IEnumerator RefreshUser()
    {
        DalnolinHttp dalnolinHttp = new DalnolinHttp(new Http(), null);
        var parameters = new Params();
        yield return dalnolinHttp.Get($"{parameters.ApiUrl}/users");
        // On any other status the stored user info is left as it was, so UpdateData redraws the
        // previous list.
        if (dalnolinHttp.response.StatusCode == 200)
            UserStorage.SaveUserInfo(dalnolinHttp.response.Body);
    }

    private void UpdateData()
    {
        user = UserStorage.RetrieveUserInfo();
        GetArks();
    }

    public void OpenShop()
    {
        // Shop.lastType is static, so the value survives the scene load and is there when the Shop
        // scene reads it.
        Shop.lastType = "ARKS";
        SceneManager.LoadScene("Shop");
    }

    public static string FirstCharToUpper(string input)
    {
        // Null or empty input throws instead of returning.
        if (string.IsNullOrEmpty(input))
            throw new ArgumentException("ARGH!");
        char first = input.First();
        // Only the first character changes. For example, "arks" becomes "Arks" and "ARKS" stays
        // the same.
        return first.ToString().ToUpper() + input.Substring(1);
    }
}
