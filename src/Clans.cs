/*
 * Runs the clan screen. Start reads the user, prices and cached clan list from UserStorage, then
 * ShowClan shows either the clan that contains the user or the search panel. Three panels (Clan,
 * Search, Create) are swapped by moving their anchored x position between 0 and 4000, and each
 * swap rebinds the one back button through SetBack. Member and request rows are rebuilt in a
 * single grid by destroying its children and instantiating prefabs. Server actions run as
 * coroutines that map status codes and message strings to localized popups; on success most of
 * them refetch every clan through GetClanData, which stores the list and redraws with ShowClan.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Newtonsoft.Json.Linq;
using Dalnolin.Data;
using Dalnolin.Params;
using Dalnolin.Utils;
using Dalnolin.Http;
using Mgl;

public class Clans : MonoBehaviour
{
    /// <summary>
    /// The one back button for all panels; SetBack replaces its listeners, so where it leads
    /// depends on which panel was drawn last.
    /// </summary>
    public Button GoBackButton;
    /// <summary>
    /// Holds either member rows or request rows; both views clear it before filling it.
    /// </summary>
    public GridLayoutGroup Grid;
    /// <summary>
    /// Row prefab; the code expects children named Username, Rank, Accept and Decline.
    /// </summary>
    public GameObject Member;
    /// <summary>
    /// Heading row prefab for the requests view, with a child named Text.
    /// </summary>
    public GameObject Member_Title;
    private UserStorage userStorage;
    private I18n i18n;
    private User userInfo;
    public Button NewButton;
    public Button RequestButton;
    public Text createPrice;
    /// <summary>
    /// Prices by key; Start reads "newClan" and scales it down by 10^8 for display.
    /// </summary>
    private Dictionary<string, double> pricesInfo;
    public Button ShowRequestsButton;
    /// <summary>
    /// Clan from the stored list whose members include the user, or null; the requests view reads
    /// its requests.
    /// </summary>
    private Clan myClan;
    public GameObject Confirm_PopUp;
    /// <summary>
    /// Set by ShowClan; PrintClan and PrintSearch use it to choose where the back button goes.
    /// </summary>
    private bool hasClan;
    /// <summary>
    /// Id of the clan most recently drawn by LoadClan, which may be a searched clan; CallJoinClan
    /// builds its URL from it.
    /// </summary>
    private string currentClan;

    // Start is called before the first frame update
    void Start()
    {
        this.userStorage = new UserStorage();
        this.i18n = Mgl.I18n.Instance;
        this.userInfo = this.userStorage.RetrieveUserInfo();
        this.pricesInfo = this.userStorage.RetrievePrices();
        // Shown with eight decimals, so a stored 150000000 is displayed as "1.50000000".
        this.createPrice.text = (this.pricesInfo["newClan"] / System.Math.Pow(10, 8)).ToString("F8");
        // Draws from the clan list already in storage; Start itself sends no request.
        this.ShowClan();
    }

    /// <summary>
    /// Fetches every clan, stores the response body of a 200 reply, then redraws from the stored
    /// list; an error reply keeps the list stored before.
    /// </summary>
    public IEnumerator GetClanData()
    {
        DalnolinHttp dalnolinHttp = new DalnolinHttp(new Http(), null);
        Params paramaters = new Params();
        yield return dalnolinHttp.Get(paramaters.ApiUrl + "/clans");

        if (dalnolinHttp.response.StatusCode == 200)
            this.userStorage.SaveClans(dalnolinHttp.response.Body);
        // Runs after every reply, so myClan and hasClan are recomputed and a join, leave or create
        // moves the user between the clan and search views.
        this.ShowClan();
    }

    // Load Clan
    private void ShowClan()
    {
        // Membership is decided only from the stored list, so it is as current as the last
        // GetClanData save.
        this.myClan = this.GetMyClan();
        if (this.myClan != null)
        {
            this.hasClan = true;
            // LoadClan runs before PrintClan because PrintClan only moves panels and rebinds the
            // back button; the grid must already hold the members.
            this.LoadClan(this.myClan);
            this.PrintClan();
            this.NewButton.gameObject.SetActive(false);
        }
        else
        {
            this.hasClan = false;
            this.NewButton.gameObject.SetActive(true);
            this.SetBack(GoBack);
            this.PrintSearch();
        }
    }

    /// <summary>
    /// Fills the detail labels and swaps the hero's animator for one loaded from Resources at
    /// Animations/&lt;class&gt;/&lt;skin&gt;/Controller, using the untranslated class name. The
    /// labels and the Hero object are looked up by name, so they must exist and be active.
    /// </summary>
    private void ShowDetails(UserShort member)
    {
        GameObject.Find("Name_Active").GetComponent<Text>().text = i18n.__("Name") + ": " + member.character.name;
        GameObject.Find("Username_Active").GetComponent<Text>().text = i18n.__("Username") + ": " + member.username;
        GameObject.Find("Class_Active").GetComponent<Text>().text = i18n.__("Class") + ": " + this.GetClassName(member.character.classId, true);
        GameObject.Find("Rank_Active").GetComponent<Text>().text = i18n.__("Rank") + ": " + i18n.__(member.elo.rank);
        GameObject.Find("Level_Active").GetComponent<Text>().text = i18n.__("Level") + ": " + member.character.exp.level;
        Animator animator = GameObject.Find("Hero").GetComponent<Animator>();
        RuntimeAnimatorController runtimeAnimator = Resources.Load<RuntimeAnimatorController>("Animations/" + this.GetClassName(member.character.classId, false) + "/" + member.character.skin + "/Controller");
        animator.runtimeAnimatorController = runtimeAnimator;
    }

    /// <summary>
    /// Scans every clan and each of its members for the user's id and returns the first clan found,
    /// or null when the user is in none.
    /// </summary>
    private Clan GetMyClan()
    {
        Clan[] clans = this.userStorage.RetrieveClans();

        foreach (Clan clan in clans)
        {
            UserShort[] members = clan.members;
            foreach (UserShort member in members)
            {
                if (member.id == this.userInfo.id)
                {
                    return clan;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// With language true the matched class name is translated; with false the raw name is returned
    /// for resource paths. When no class id matches, both modes return the translated "Common"
    /// text.
    /// </summary>
    public string GetClassName(string classId, bool language)
    {

        Class[] classes = this.userStorage.RetrieveClasses();
        string className = this.i18n.__("Common");

        foreach (Class classs in classes)
        {
            if (classs.id == classId)
            {
                if (language)
                {
                    className = this.i18n.__(classs.name);
                }
                else
                {
                    className = classs.name;
                }
                break;
            }
        }
        return className;
    }

    /// <summary>
    /// Matches the typed text against whole clan names, ignoring case through ToLower: "wolves"
    /// finds "Wolves", but "wolf" does not. The first match is drawn; with none, a NotFound popup
    /// appears.
    /// </summary>
    public void SearchClan()
    {
        string clanSearch = GameObject.Find("SearchInput_Text").GetComponent<Text>().text;

        Clan[] clans = this.userStorage.RetrieveClans();

        foreach (Clan clan in clans)
        {
            if (clan.name.ToLower() == clanSearch.ToLower())
            {
                this.LoadClan(clan);
                // PrintClan then rebinds the back button from hasClan: to PrintSearch when the
                // user has no clan, to GoBack when they do.
                this.SetBack(PrintSearch);
                this.PrintClan();
                return;
            }
        }

        PopupConfirm.Show(this.i18n.__("Alert"), this.i18n.__("NotFound"));
    }

    public void CreateClan()
    {
        this.SetBack(PrintSearch);
        this.PrintCreate();
    }

    /// <summary>
    /// RemoveAllListeners drops listeners added from code, not ones set in the Inspector, so only
    /// one code-bound target stays.
    /// </summary>
    public void SetBack(UnityEngine.Events.UnityAction action)
    {
        this.GoBackButton.onClick.RemoveAllListeners();
        this.GoBackButton.onClick.AddListener(action);
    }

    /// <summary>
    /// Panels are hidden by moving them to x = 4000 instead of deactivating them, which keeps them
    /// active so later GameObject.Find calls, which skip inactive objects, still locate them.
    /// </summary>
    public void PrintClan()
    {
        GameObject findClan = GameObject.Find("Clan");
        RectTransform rectClan = findClan.GetComponent<RectTransform>();
        rectClan.anchoredPosition = new Vector2(0, 0);

        GameObject findSearch = GameObject.Find("Search");
        RectTransform rectSearch = findSearch.GetComponent<RectTransform>();
        rectSearch.anchoredPosition = new Vector2(4000, 0);

        GameObject findCreate = GameObject.Find("Create");
        RectTransform rectCreate = findCreate.GetComponent<RectTransform>();
        rectCreate.anchoredPosition = new Vector2(4000, 0);

        if (this.hasClan)
        {
            this.SetBack(GoBack);
        }
        else
        {
            this.SetBack(PrintSearch);
        }
    }

    /// <summary>
    /// With a clan, back returns to the Clan panel as it was last filled, which after a search
    /// shows the searched clan rather than the user's own.
    /// </summary>
    public void PrintSearch()
    {
        GameObject findClan = GameObject.Find("Clan");
        RectTransform rectClan = findClan.GetComponent<RectTransform>();
        rectClan.anchoredPosition = new Vector2(4000, 0);

        GameObject findSearch = GameObject.Find("Search");
        RectTransform rectSearch = findSearch.GetComponent<RectTransform>();
        rectSearch.anchoredPosition = new Vector2(0, 0);

        GameObject findCreate = GameObject.Find("Create");
        RectTransform rectCreate = findCreate.GetComponent<RectTransform>();
        rectCreate.anchoredPosition = new Vector2(4000, 0);

        if (this.hasClan)
        {
            this.SetBack(PrintClan);
        }
        else
        {
            this.SetBack(GoBack);
        }
    }

    public void PrintCreate()
    {
        GameObject findClan = GameObject.Find("Clan");
        RectTransform rectClan = findClan.GetComponent<RectTransform>();
        rectClan.anchoredPosition = new Vector2(4000, 0);

        GameObject findSearch = GameObject.Find("Search");
        RectTransform rectSearch = findSearch.GetComponent<RectTransform>();
        rectSearch.anchoredPosition = new Vector2(4000, 0);

        GameObject findCreate = GameObject.Find("Create");
        RectTransform rectCreate = findCreate.GetComponent<RectTransform>();
        rectCreate.anchoredPosition = new Vector2(0, 0);

        this.SetBack(PrintSearch);
    }

    /// <summary>
    /// Leaves this scene entirely; no clan state is kept for the next visit.
    /// </summary>
    public void GoBack()
    {
        SceneManager.LoadScene("MainMenu");
    }

    /// <summary>
    /// Rebuilds the members view for any clan, the user's own or a searched one. The Request button
    /// stays visible unless the user is among the members, and the requests button is shown only
    /// when the user created this clan. The first member's details fill the detail panel.
    /// </summary>
    private void LoadClan(Clan clan)
    {
        foreach (Transform child in this.Grid.transform)
        {
            // Destroy is deferred to the end of the frame, so old rows are still children while
            // the new ones are added.
            Destroy(child.gameObject);
        }

        Vector3 formScale = new Vector3(1f, 1f, 1f);
        
        GameObject.Find("Title_Text").GetComponent<Text>().text = clan.name;

        this.RequestButton.gameObject.SetActive(true);
        this.ShowRequestsButton.gameObject.SetActive(false);
        this.currentClan = clan.id;

        if (clan.creator.id.Equals(this.userInfo.id))
        {
            this.ShowRequestsButton.gameObject.SetActive(true);
        }

        bool firstMemberShort = true;
        foreach (UserShort member in clan.members)
        {
            GameObject memberButton = Instantiate(Member, transform.position, Quaternion.identity);
            // Each foreach iteration has its own member variable, so each row's click shows its
            // own member.
            UnityEngine.Events.UnityAction action = () => {
                this.ShowDetails(member);
            };

            // The remove button appears only for the creator and never on the creator's own row,
            // so the creator cannot remove themselves from here.
            if (clan.creator.id.Equals(member.id) == false && clan.creator.id.Equals(this.userInfo.id))
            {
                UnityEngine.Events.UnityAction deleteAction = () => {
                    this.ButtonDeleteUserFromClan(member.id);
                };
                memberButton.transform.Find("Decline").GetComponent<Button>().onClick.AddListener(deleteAction);
                memberButton.transform.Find("Decline").gameObject.SetActive(true);
            }

            if (member.id.Equals(this.userInfo.id))
            {
                this.RequestButton.gameObject.SetActive(false);
            }

            memberButton.GetComponent<Button>().onClick.AddListener(action);
            memberButton.transform.Find("Username").GetComponent<Text>().text = member.username;
            memberButton.transform.Find("Rank").GetComponent<Text>().text = i18n.__(member.elo.rank);
            // SetParent keeps the world position by default and can change the local scale, so the
            // scale is reset to 1 on the next line.
            memberButton.transform.SetParent(this.Grid.transform);
            memberButton.transform.localScale = formScale;

            // Only the first row fills the details, so opening a clan shows a member without a
            // click.
            if (firstMemberShort)
            {
                this.ShowDetails(member);
                firstMemberShort = false;
            }
        }

        UnityEngine.Events.UnityAction goBack = () => {
            this.GoBack();
        };
        this.GoBackButton.onClick.AddListener(goBack);

        UnityEngine.Events.UnityAction showRequests = () => {
            this.ButtonShowRequestsClan();
        };
        // Clearing first lets this button act as a toggle: here it opens requests, and
        // ButtonShowRequestsClan rebinds it to return to members.
        this.ShowRequestsButton.onClick.RemoveAllListeners();
        this.ShowRequestsButton.GetComponent<Button>().onClick.AddListener(showRequests);
        this.ShowRequestsButton.transform.Find("Text").GetComponent<Text>().text = i18n.__("ShowRequests");
    }

    public void ButtonCreateClan()
    {
        StartCoroutine(CallCreateNewClan());
    }

    /// <summary>
    /// Shows the shared confirm popup; the network call runs only if the user presses Confirm.
    /// </summary>
    public void ButtonLiveClan()
    {
        this.Confirm_PopUp.SetActive(true);
        UnityEngine.Events.UnityAction action = () => {
            StartCoroutine(CallLiveClan());
        };
        // The four confirm actions share this one popup button, so its listeners are replaced each
        // time to make sure only the latest action runs.
        this.Confirm_PopUp.transform.Find("Confirm_Popup").Find("Button_Confirm").GetComponent<Button>().onClick.RemoveAllListeners();
        this.Confirm_PopUp.transform.Find("Confirm_Popup").Find("Button_Confirm").GetComponent<Button>().onClick.AddListener(action);
        this.Confirm_PopUp.transform.Find("Confirm_Popup").Find("Message").GetComponent<Text>().text = i18n.__("ConfirmLeaveClan");
    }

    public void ButtonCloseConfirmPopUp()
    {
        this.Confirm_PopUp.SetActive(false);
    }    

    /// <summary>
    /// The user id is captured in the closure, so it is fixed when the popup opens.
    /// </summary>
    public void ButtonAcceptJoinClan(string userId)
    {
        this.Confirm_PopUp.SetActive(true);
        UnityEngine.Events.UnityAction action = () => {
            StartCoroutine(CallAcceptJoinClan(userId));
        };
        this.Confirm_PopUp.transform.Find("Confirm_Popup").Find("Button_Confirm").GetComponent<Button>().onClick.RemoveAllListeners();
        this.Confirm_PopUp.transform.Find("Confirm_Popup").Find("Button_Confirm").GetComponent<Button>().onClick.AddListener(action);
        this.Confirm_PopUp.transform.Find("Confirm_Popup").Find("Message").GetComponent<Text>().text = i18n.__("ConfirmJoinClan");
    }

    public void ButtonDeclineJoinClan(string userId)
    {
        this.Confirm_PopUp.SetActive(true);
        UnityEngine.Events.UnityAction action = () => {
            StartCoroutine(this.CallDeclineJoinClan(userId));
        };
        this.Confirm_PopUp.transform.Find("Confirm_Popup").Find("Button_Confirm").GetComponent<Button>().onClick.RemoveAllListeners();
        this.Confirm_PopUp.transform.Find("Confirm_Popup").Find("Button_Confirm").GetComponent<Button>().onClick.AddListener(action);
        this.Confirm_PopUp.transform.Find("Confirm_Popup").Find("Message").GetComponent<Text>().text = i18n.__("ConfirmDeclineClan");
    }

    /// <summary>
    /// Asks to join the clan in currentClan, the one drawn last.
    /// </summary>
    public void ButtonJoinClan()
    {
        StartCoroutine(CallJoinClan());
    }

    public void ButtonDeleteUserFromClan(string userId)
    {
        this.Confirm_PopUp.SetActive(true);
        UnityEngine.Events.UnityAction action = () => {
            StartCoroutine(CallDeleteUserFromClan(userId));
        };
        this.Confirm_PopUp.transform.Find("Confirm_Popup").Find("Button_Confirm").GetComponent<Button>().onClick.RemoveAllListeners();
        this.Confirm_PopUp.transform.Find("Confirm_Popup").Find("Button_Confirm").GetComponent<Button>().onClick.AddListener(action);
        this.Confirm_PopUp.transform.Find("Confirm_Popup").Find("Message").GetComponent<Text>().text = i18n.__("ConfirmDeleteUserFromClan");
    }

    /// <summary>
    /// Lists myClan's pending requests in the grid, each with Accept and Decline wired to confirm
    /// popups. With no requests, one "NoRequests" heading row is shown; otherwise a "JoinRequests"
    /// heading, then one row per request, and the first request's details.
    /// </summary>
    public void ButtonShowRequestsClan()
    {
        foreach (Transform child in this.Grid.transform)
        {
            Destroy(child.gameObject);
        }

        Vector3 formScale = new Vector3(1f, 1f, 1f);

        if (this.myClan.requests.Length == 0)
        {
            GameObject titleButton = Instantiate(Member_Title, transform.position, Quaternion.identity);
            titleButton.transform.Find("Text").GetComponent<Text>().text = i18n.__("NoRequests");
            titleButton.transform.SetParent(this.Grid.transform);
            titleButton.transform.localScale = formScale;
        }
        else
        {
            GameObject titleButton = Instantiate(Member_Title, transform.position, Quaternion.identity);
            titleButton.transform.Find("Text").GetComponent<Text>().text = i18n.__("JoinRequests");
            titleButton.transform.SetParent(this.Grid.transform);
            titleButton.transform.localScale = formScale;

            bool firstRequestMemberShort = true;
            foreach (UserShort request in this.myClan.requests)
            {
                GameObject requestButton = Instantiate(Member, transform.position, Quaternion.identity);
                UnityEngine.Events.UnityAction action = () => {
                    this.ShowDetails(request);
                };
                requestButton.GetComponent<Button>().onClick.AddListener(action);
                requestButton.transform.Find("Username").GetComponent<Text>().text = request.username;
                requestButton.transform.Find("Rank").GetComponent<Text>().text = i18n.__(request.elo.rank);

                UnityEngine.Events.UnityAction actionAcceptJoinClan = () => {
                    this.ButtonAcceptJoinClan(request.id);
                };
                
                UnityEngine.Events.UnityAction actionDeclineJoinClan = () => {
                    this.ButtonDeclineJoinClan(request.id);
                };
                
                requestButton.transform.Find("Accept").GetComponent<Button>().onClick.AddListener(actionAcceptJoinClan);
                requestButton.transform.Find("Decline").GetComponent<Button>().onClick.AddListener(actionDeclineJoinClan);

                requestButton.transform.SetParent(this.Grid.transform);
                requestButton.transform.localScale = formScale;
                requestButton.transform.Find("Accept").gameObject.SetActive(true);
                requestButton.transform.Find("Decline").gameObject.SetActive(true);

                if (firstRequestMemberShort)
                {
                    this.ShowDetails(request);
                    firstRequestMemberShort = false;
                }
            }
        }

        // The button now toggles back to the member list of the user's own clan.
        UnityEngine.Events.UnityAction actionShowMembers = () => {
            this.LoadClan(this.myClan);
        };
        this.ShowRequestsButton.onClick.RemoveAllListeners();
        this.ShowRequestsButton.GetComponent<Button>().onClick.AddListener(actionShowMembers);
        this.ShowRequestsButton.transform.Find("Text").GetComponent<Text>().text = i18n.__("ShowMembers");
    }

    public IEnumerator CallCreateNewClan()
    {
        string clanName = GameObject.Find("NameInput_Text").GetComponent<Text>().text;
        // Names of 4 to 30 characters pass, ends included: "abc" is rejected here with no request
        // sent, "abcd" is sent.
        if (clanName.Length < 4 || clanName.Length > 30)
        {
            PopupConfirm.Show(this.i18n.__("Error"), this.i18n.__("Error"));
            yield break;
        }

        DalnolinHttp dalnolinHttp = new DalnolinHttp(new Http(), null);

        var data = new Dictionary<string, string>() {
            { "name", clanName },
        };

        Params paramaters = new Params();
        yield return dalnolinHttp.Post(paramaters.ApiUrl + "/clans", Http.DictionaryToJson(data));
        Debug.Log(dalnolinHttp.response.StatusCode);
        // 201 means created; refetching lets ShowClan find the user in the new clan and switch to
        // the Clan panel.
        if (dalnolinHttp.response.StatusCode == 201)
        {
            StartCoroutine(GetClanData());
            yield break;
        }
        else if (dalnolinHttp.response.StatusCode == 409)
        {
            JToken obj = JToken.Parse(dalnolinHttp.response.Body);
            if ((string)obj["message"] == "User already has an clan")
            {
                PopupConfirm.Show(this.i18n.__("Error"), this.i18n.__("AlreadyInClan"));
                yield break;
            }
            else if ((string)obj["message"] == "Clan name already in use")
            {
                PopupConfirm.Show(this.i18n.__("Error"), this.i18n.__("ClanNameInUse"));
                yield break;
            }
            else if ((string)obj["message"] == "User doesn't have enough funds")
            {
                PopupConfirm.Show(this.i18n.__("Error"), this.i18n.__("UserDoesntHaveFunds"));
                yield break;
            }
        }
        else if (dalnolinHttp.response.StatusCode == 400)
        {
            PopupConfirm.Show(this.i18n.__("Error"), this.i18n.__("ValidationError"));
            yield break;
        }

        // Reached for any status not returned above, including unmatched 409 messages.
        PopupConfirm.Show(this.i18n.__("Error"), this.i18n.__("InternalError"));
        yield break;
    }

    /// <summary>
    /// Sends an empty JSON object as the body; on 200 only a popup is shown and the clan list is
    /// not refetched.
    /// </summary>
    public IEnumerator CallJoinClan()
    {
        DalnolinHttp dalnolinHttp = new DalnolinHttp(new Http(), null);

        var data = new Dictionary<string, string>() {};

        Params paramaters = new Params();
        yield return dalnolinHttp.Post(paramaters.ApiUrl + "/clans/" + currentClan + "/request", Http.DictionaryToJson(data));

        if (dalnolinHttp.response.StatusCode == 200)
        {
            PopupConfirm.Show(this.i18n.__("Alert"), this.i18n.__("RequestJoinClanOK"));
            yield break;
        }
        else if (dalnolinHttp.response.StatusCode == 409)
        {
            JToken obj = JToken.Parse(dalnolinHttp.response.Body);
            if ((string)obj["message"] == "Already applied to this clan")
            {
                PopupConfirm.Show(this.i18n.__("Error"), this.i18n.__("AlreadyAppliedToClan"));
                yield break;
            }
            else if ((string)obj["message"] == "User already has clan")
            {
                PopupConfirm.Show(this.i18n.__("Error"), this.i18n.__("AlreadyInClan"));
                yield break;
            }
        }
        else
        {
            PopupConfirm.Show(this.i18n.__("Error"), this.i18n.__("InternalError"));
        }

        yield break;
    }

    /// <summary>
    /// Hides the confirm popup before sending, then sends DELETE to /clans without a clan id. On
    /// 200 it refetches, and ShowClan then shows the search view once the user is no longer in the
    /// stored list.
    /// </summary>
    public IEnumerator CallLiveClan()
    {
        this.Confirm_PopUp.SetActive(false);
        DalnolinHttp dalnolinHttp = new DalnolinHttp(new Http(), null);

        Params paramaters = new Params();
        yield return dalnolinHttp.Delete(paramaters.ApiUrl + "/clans");

        if (dalnolinHttp.response.StatusCode == 200)
        {
            PopupConfirm.Show(this.i18n.__("Alert"), this.i18n.__("LeaveClanOK"));
            this.myClan = this.GetMyClan();
            StartCoroutine(GetClanData());
            yield break;
        }
        else if (dalnolinHttp.response.StatusCode == 409)
        {
            PopupConfirm.Show(this.i18n.__("Error"), this.i18n.__("YouNotInClan"));
            yield break;
        }
        else if (dalnolinHttp.response.StatusCode == 403)
        {
            PopupConfirm.Show(this.i18n.__("Error"), this.i18n.__("CreatorCannotLeaveClan"));
            yield break;
        }
        else
        {
            PopupConfirm.Show(this.i18n.__("Error"), this.i18n.__("InternalError"));
        }

        yield break;
    }

    /// <summary>
    /// Accepts one join request; success is 204, not 200.
    /// </summary>
    public IEnumerator CallAcceptJoinClan(string userId)
    {
        this.Confirm_PopUp.SetActive(false);
        DalnolinHttp dalnolinHttp = new DalnolinHttp(new Http(), null);

        var data = new Dictionary<string, string>() {};

        Params paramaters = new Params();
        yield return dalnolinHttp.Post(paramaters.ApiUrl + "/clans/user/" + userId + "/accept", Http.DictionaryToJson(data));
        
        if (dalnolinHttp.response.StatusCode == 204)
        {
            PopupConfirm.Show(this.i18n.__("Alert"), this.i18n.__("RequestJoinClanAccepted"));
            // StartCoroutine runs the fetch only to its first yield, so ButtonShowRequestsClan
            // draws from myClan as stored before the reply; when the fetch ends, ShowClan replaces
            // the grid with the member view.
            StartCoroutine(GetClanData());
            this.ButtonShowRequestsClan();
            yield break;
        }
        else if (dalnolinHttp.response.StatusCode == 409)
        {
            PopupConfirm.Show(this.i18n.__("Error"), this.i18n.__("AlreadyInClan"));
            yield break;
        }
        else if (dalnolinHttp.response.StatusCode == 403)
        {
            PopupConfirm.Show(this.i18n.__("Error"), this.i18n.__("NotAllowedThisAction"));
            yield break;
        }
        else
        {
            PopupConfirm.Show(this.i18n.__("Error"), this.i18n.__("InternalError"));
        }

        yield break;
    }

    /// <summary>
    /// Declines one join request; on 204 it refetches and redraws the requests the same way as
    /// accepting.
    /// </summary>
    public IEnumerator CallDeclineJoinClan(string userId)
    {
        this.Confirm_PopUp.SetActive(false);
        DalnolinHttp dalnolinHttp = new DalnolinHttp(new Http(), null);

        var data = new Dictionary<string, string>() {};

        Params paramaters = new Params();
        yield return dalnolinHttp.Post(paramaters.ApiUrl + "/clans/user/" + userId + "/decline", Http.DictionaryToJson(data));
        
        if (dalnolinHttp.response.StatusCode == 204)
        {
            PopupConfirm.Show(this.i18n.__("Alert"), this.i18n.__("RequestJoinClanDeclined"));
            StartCoroutine(GetClanData());
            this.ButtonShowRequestsClan();
            yield break;
        }
        else if (dalnolinHttp.response.StatusCode == 403)
        {
            PopupConfirm.Show(this.i18n.__("Error"), this.i18n.__("NotAllowedThisAction"));
            yield break;
        }
        else
        {
            PopupConfirm.Show(this.i18n.__("Error"), this.i18n.__("InternalError"));
        }

        yield break;
    }

    /// <summary>
    /// Removes a member with DELETE; on 204 the refetch redraws the clan through ShowClan without
    /// the removed user.
    /// </summary>
    public IEnumerator CallDeleteUserFromClan(string userId)
    {
        this.Confirm_PopUp.SetActive(false);
        DalnolinHttp dalnolinHttp = new DalnolinHttp(new Http(), null);

        Params paramaters = new Params();
        yield return dalnolinHttp.Delete(paramaters.ApiUrl + "/clans/user/" + userId + "/remove");
        
        if (dalnolinHttp.response.StatusCode == 204)
        {
            PopupConfirm.Show(this.i18n.__("Alert"), this.i18n.__("UserDeletedFromClan"));
            StartCoroutine(GetClanData());
            yield break;
        }
        else if (dalnolinHttp.response.StatusCode == 403)
        {
            PopupConfirm.Show(this.i18n.__("Error"), this.i18n.__("NotAllowedThisAction"));
            yield break;
        }
        else
        {
            PopupConfirm.Show(this.i18n.__("Error"), this.i18n.__("InternalError"));
        }

        yield break;
    }
}
