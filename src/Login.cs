/*
 * Signs a user in from a Unity login screen and routes them to the next scene. Start sets the
 * localized labels and makes the forgot-password text open a recovery page in the browser, and
 * Update moves keyboard focus with Tab. LoginUser blocks repeat presses and starts the
 * CallLoginUser coroutine. That coroutine posts the credentials, stores the returned token, then
 * fetches the profile, balance, notifications and clans one after another. The button label is the
 * state the two methods share: LoginUser swaps it for "..." and the coroutine puts it back when
 * sign-in fails.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using Mgl;
using Dalnolin.Params;
using Dalnolin.Http;
using Newtonsoft.Json.Linq;
using Dalnolin.Utils;
using UnityEngine.SceneManagement;

public class Login : MonoBehaviour
{
    public InputField Email;
    public InputField Password;
    public Button LoginButton;
    public Text ForgotPassword;
    public Text DoNotHave;
    /// <summary>
    /// Label captured before "..." is shown. It is restored only on the failure paths, because a
    /// successful sign-in loads a new scene.
    /// </summary>
    private string LoginButtonText;
    private I18n i18n;

    public void Start()
    {
        i18n = I18n.Instance;

        ForgotPassword.GetComponent<Text>().text = i18n.__("ForgotPassword");
        DoNotHave.GetComponent<Text>().text = i18n.__("YouDoNotHave");

        // Clearing the click listeners first means only the recovery-page listener added below
        // runs on click.
        ForgotPassword.GetComponent<Button>().onClick.RemoveAllListeners();
        ForgotPassword.GetComponent<Button>().onClick.AddListener(() =>
        {
            Application.OpenURL("https://accounts.example/account/#/recover_password");
        });
    }
    public void Update()
    {
        // Left Shift+Tab moves focus up and plain Tab moves it down, using the focused
        // Selectable's navigation neighbours. Right Shift is not checked, so Right Shift+Tab also
        // moves down. Nothing happens when no object has focus.
        if (Input.GetKeyDown(KeyCode.Tab))
        {
            if (Input.GetKey(KeyCode.LeftShift))
            {
                if (EventSystem.current.currentSelectedGameObject != null)
                {
                    Selectable next = EventSystem.current.currentSelectedGameObject.GetComponent<Selectable>().FindSelectableOnUp();
                    if (next != null)
                    {
                        next.Select();
                    }
                }
            }
            else
            {
                if (EventSystem.current.currentSelectedGameObject != null)
                {
                    Selectable next = EventSystem.current.currentSelectedGameObject.GetComponent<Selectable>().FindSelectableOnDown();
                    if (next != null)
                    {
                        next.Select();
                    }
                }
            }
        }
    }

    public void LoginUser()
    {
        // A press while the sign-in runs ("..." shown) is ignored. The label is saved here and
        // restored on every failure path so the "..." busy marker never sticks.
        if (LoginButton.GetComponentInChildren<Text>().text == "...")
        {
            return;
        }
        LoginButtonText = LoginButton.GetComponentInChildren<Text>().text;
        LoginButton.GetComponentInChildren<Text>().text = "...";
        StartCoroutine(CallLoginUser());
    }

    public IEnumerator CallLoginUser()
    {
        string email = Email.text;
        string password = Password.text;

        // Only truly empty fields are rejected; whitespace-only input is still sent to the server.
        if (email.Equals(string.Empty) || password.Equals(string.Empty))
        {
            PopupConfirm.Show(i18n.__("Error"), i18n.__("MissingFields"));
            LoginButton.GetComponentInChildren<Text>().text = LoginButtonText;
            yield break;
        }

        // One client serves every request, and each call replaces http.response, so each status
        // check must come straight after its own yield.
        DalnolinHttp http = new DalnolinHttp(new Http());

        var data = new Dictionary<string, string> {
            { "email", email},
            { "password", password }
        };

        Params paramaters = new Params();
        yield return http.Post(paramaters.ApiUrl + "/users/login", Http.DictionaryToJson(data));

        // Any non-200 status, including server errors, is shown as a wrong user or password.
        if (http.response.StatusCode == 200)
        {
            UserStorage userStorage = new UserStorage();

            JToken loginResponseBody = JToken.Parse(http.response.Body);

            userStorage.SaveToken((string)loginResponseBody.SelectToken("access_token"));
            // Expiry is stored as an absolute time: a Now() of 1000 with expires_in of 3600 stores
            // 4600.
            userStorage.SaveTokenExpiration(Dalnolin.Utils.Time.Now() + (long)loginResponseBody.SelectToken("expires_in"));


            yield return http.Get(paramaters.ApiUrl + "/users");
            if (http.response.StatusCode == 200)
            {
                userStorage.SaveUserInfo(http.response.Body);
                JToken userInfo = JToken.Parse(http.response.Body);

                // Read before the later requests overwrite http.response. An empty characters
                // collection gives false, which sends the user to class selection.
                bool hasCharacters = userInfo.SelectToken("characters").HasValues;

                // Balance, notifications and clans are saved only on 200, so a failed call does
                // not store its error body.
                yield return http.Get(paramaters.ApiUrl + "/users/balance");
                if (http.response.StatusCode == 200)
                {
                    userStorage.SaveDalnolinBalance(http.response.Body);
                }

                yield return http.Get(paramaters.ApiUrl + "/notifications");
                if (http.response.StatusCode == 200)
                {
                    userStorage.SaveNotifications(http.response.Body);
                }

                yield return http.Get(paramaters.ApiUrl + "/clans");
                if (http.response.StatusCode == 200)
                {
                    userStorage.SaveClans(http.response.Body);
                }

                if (!hasCharacters)
                {
                    SceneManager.LoadScene("SelectClass");
                }
                else
                {
                    SceneManager.LoadScene("MainMenu");
                }

                // Returning here skips the label restore; the scene load replaces this screen.
                yield break;
            }
            // The token is already saved at this point, but a failed profile fetch is reported as
            // an internal error.
            LoginButton.GetComponentInChildren<Text>().text = LoginButtonText;
            PopupConfirm.Show(i18n.__("Error"), i18n.__("InternalError"));
            yield break;
        }
        LoginButton.GetComponentInChildren<Text>().text = LoginButtonText;
        PopupConfirm.Show(i18n.__("Error"), i18n.__("UserPasswordWrong"));
        yield break;
    }

    public void GoToRegister()
    {
        SceneManager.LoadScene("Register");
    }
}
