/*
 * Drives a sign-up screen. Start caches the button label, localizes the consent texts and wires
 * the checkbox button to show or hide its first child, and Update moves focus with Tab and
 * Shift+Tab. RegisterUser sets the label to "..." and starts the CallRegisterUser coroutine, which
 * checks consent, empty fields, matching passwords and the username, password and email formats
 * before posting to the API. On 201 it stores the returned token, fetches user info, balance,
 * notifications and clans, and loads the SelectClass scene. Every rejection shows a localized
 * popup and restores the label cached in Start.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Dalnolin.Http;
using Dalnolin.Params;
using Dalnolin.Utils;
using Mgl;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class Register : MonoBehaviour
{

    private I18n i18n;
    public InputField Email;
    public InputField Username;
    public InputField Password;
    public InputField RepeatPassword;
    public Button RegisterButton;
    public Text Iaccept;
    public Text PrivatePolicy;
    public GameObject ActiveCheckbox;
    /// <summary>
    /// Read in Start before any click, so each failed attempt can restore the label after
    /// RegisterUser replaced it with "...".
    /// </summary>
    string RegisterButtonText;

    public void Start()
    {
        RegisterButtonText = RegisterButton.GetComponentInChildren<Text>().text;

        i18n = I18n.Instance;

        Iaccept.GetComponent<Text>().text = i18n.__("IAccepet");
        PrivatePolicy.GetComponent<Text>().text = i18n.__("PrivatePolicy");

        // The first child's Image object holds the checked state, and CallRegisterUser later reads
        // its activeSelf as consent.
        GameObject activeCheck = ActiveCheckbox.transform.GetChild(0).GetComponent<Image>().gameObject;
 
         // Listeners are cleared first so one click toggles once, because two handlers would flip
         // the child twice and leave it unchanged.
         ActiveCheckbox.GetComponent<Button>().onClick.RemoveAllListeners();
 
         ActiveCheckbox.GetComponent<Button>().onClick.AddListener(delegate ()
         {
             activeCheck.SetActive(!activeCheck.activeSelf);
         });
    }

    public void Update()
    {
        // Tab moves forward and Shift+Tab moves back. Username and Password are routed explicitly,
        // and other fields use their right or left navigation neighbour. Nothing happens while no
        // object is selected.
        if (Input.GetKeyDown(KeyCode.Tab))
        {
            if (Input.GetKey(KeyCode.LeftShift) && EventSystem.current.currentSelectedGameObject != null)
            {
                // Shift+Tab from Password jumps straight to Username, while RepeatPassword and
                // Email fall back to the left neighbour.
                if (Password.isFocused)
                {
                    Username.Select();
                }
                else
                {
                    Selectable nextSelectable = EventSystem.current.currentSelectedGameObject.GetComponent<Selectable>().FindSelectableOnLeft();
                    if (nextSelectable)
                    {
                        nextSelectable.Select();
                    }
                }
            }
            else if (EventSystem.current.currentSelectedGameObject != null)
            {

                if (Username.isFocused)
                {
                    Password.Select();
                }
                else if (Password.isFocused)
                {
                    RepeatPassword.Select();
                }
                else
                {
                    Selectable nextSelectable = EventSystem.current.currentSelectedGameObject.GetComponent<Selectable>().FindSelectableOnRight();

                    if (nextSelectable)
                    {
                        nextSelectable.Select();
                    }
                }
            }

        }

    }

    public void OpenTerms()
    {
        Application.OpenURL("https://playarker.example/policy");
    }

    /// <summary>
    /// Bound to the register button. The label stays "..." until the coroutine restores it or a
    /// scene loads.
    /// </summary>
    public void RegisterUser()
    {
        RegisterButton.GetComponentInChildren<Text>().text = "...";
        StartCoroutine(CallRegisterUser());
    }

    public IEnumerator CallRegisterUser()
    {
        string email = Email.text;
        string username = Username.text;
        string password = Password.text;
        string repeatPassword = RepeatPassword.text;

        // This is the same child that Start toggles, and an inactive child means consent was not
        // given.
        GameObject activeCheck = ActiveCheckbox.transform.GetChild(0).GetComponent<Image>().gameObject;

        if (!activeCheck.activeSelf)
        {
            PopupConfirm.Show(i18n.__("Error"), i18n.__("AcceptPrivatePolicy"));
            RegisterButton.GetComponentInChildren<Text>().text = RegisterButtonText;
            yield break;
        }

        // Checks run in order and stop at the first failure, so each attempt shows at most one
        // validation popup.
        if (email.Equals(string.Empty) || username.Equals(string.Empty) || password.Equals(string.Empty) || repeatPassword.Equals(string.Empty))
        {
            PopupConfirm.Show(i18n.__("Error"), i18n.__("MissingFields"));
            RegisterButton.GetComponentInChildren<Text>().text = RegisterButtonText;
            yield break;
        }

        if (password != repeatPassword)
        {
            PopupConfirm.Show(i18n.__("Error"), i18n.__("PasswordNotMatch"));
            RegisterButton.GetComponentInChildren<Text>().text = RegisterButtonText;
            yield break;
        }

        // The anchors make the whole username match 4 to 14 allowed characters, so "abc" (3) or a
        // 15-character name gives zero matches.
        MatchCollection mcUsername = Regex.Matches(username, @"^[a-zA-Z\d-_]{4,14}$");

        if (mcUsername.Count == 0)
        {
            PopupConfirm.Show(i18n.__("Error"), i18n.__("InvalidUsername"));
            RegisterButton.GetComponentInChildren<Text>().text = RegisterButtonText;
            yield break;
        }

        // Lookaheads require at least 8 characters, including a word character, a digit and one of
        // the listed symbols. For example, "abc12345!" passes, while "abcdefgh" fails because it
        // has no digit and no symbol.
        MatchCollection mcPassword = Regex.Matches(password, @"^(?=.*\w)(?=.*\d)(?=.*[!@#$&*=%?]).{8,}$");

        if (mcPassword.Count == 0)
        {
            PopupConfirm.Show(i18n.__("Error"), i18n.__("InvalidPassword"));
            RegisterButton.GetComponentInChildren<Text>().text = RegisterButtonText;
            yield break;
        }

        if (!Dobro.Text.RegularExpressions.TestEmail.IsEmail(email))
        {
            PopupConfirm.Show(i18n.__("Error"), i18n.__("InvalidEmail"));
            RegisterButton.GetComponentInChildren<Text>().text = RegisterButtonText;
            yield break;
        }

        // One client serves every request in this attempt, and each Post or Get overwrites its
        // response, so each status check reads only the call just before it.
        DalnolinHttp dalnolinHttp = new DalnolinHttp(new Http(), null);
        Dictionary<string, string> data = new Dictionary<string, string>()
        {
            { "username", username },
            { "email", email },
            { "password", password },
        };

        Params paramaters = new Params();
        yield return dalnolinHttp.Post(paramaters.ApiUrl + "/users", Http.DictionaryToJson(data));

        // A 201 body is parsed for access_token and expires_in.
        if (dalnolinHttp.response.StatusCode == 201)
        {
            UserStorage userStorage = new UserStorage();
            Newtonsoft.Json.Linq.JToken body = Newtonsoft.Json.Linq.JToken.Parse(dalnolinHttp.response.Body);
            userStorage.SaveToken((string)body.SelectToken("access_token"));
            // expires_in is added to Time.Now(), so the saved value is an absolute moment: a Now
            // of 1000 and an expires_in of 3600 store 4600.
            userStorage.SaveTokenExpiration(Dalnolin.Utils.Time.Now() + (long)body.SelectToken("expires_in"));

            // These requests run after the token is saved and their bodies are stored only on 200,
            // so a failed call does not store its error body.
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

            yield return dalnolinHttp.Get(paramaters.ApiUrl + "/notifications");
            if (dalnolinHttp.response.StatusCode == 200)
            {
                userStorage.SaveNotifications(dalnolinHttp.response.Body);
            }

            yield return dalnolinHttp.Get(paramaters.ApiUrl + "/clans");
            if (dalnolinHttp.response.StatusCode == 200)
            {
                userStorage.SaveClans(dalnolinHttp.response.Body);
            }

            // The scene loads even if some follow-up GETs failed, because only the token is
            // required here.
            SceneManager.LoadScene("SelectClass");
        }
        else if (dalnolinHttp.response.StatusCode == 409)
        {
            Newtonsoft.Json.Linq.JToken body = Newtonsoft.Json.Linq.JToken.Parse(dalnolinHttp.response.Body);
            // Only this exact message text selects the username popup, and any other 409 body is
            // reported as an email conflict.
            if ((string)body["message"] == "Username already in use")
            {
                PopupConfirm.Show(i18n.__("Error"), i18n.__("UsernameUsed"));
            }
            else
            {
                PopupConfirm.Show(i18n.__("Error"), i18n.__("EmailUsed"));
            }
            RegisterButton.GetComponentInChildren<Text>().text = RegisterButtonText;
            yield break;
        }
        else if (dalnolinHttp.response.StatusCode == 400)
        {
            // The 400 body is logged for diagnosis while the user sees a generic validation
            // message.
            Debug.Log(dalnolinHttp.response.Body);
            PopupConfirm.Show(i18n.__("Error"), i18n.__("ValidationError"));
            RegisterButton.GetComponentInChildren<Text>().text = RegisterButtonText;
            yield break;
        }
        else
        {
            // Any other status, such as 500, ends with the generic internal-error popup.
            RegisterButton.GetComponentInChildren<Text>().text = RegisterButtonText;
            PopupConfirm.Show(i18n.__("Error"), i18n.__("InternalError"));
            yield break;
        }
    }

    /// <summary>
    /// Sends nothing; loading Login discards what was typed on this screen.
    /// </summary>
    public void GoBack()
    {
        SceneManager.LoadScene("Login");
    }

}
