/*
 * Drives the start screen. It downloads the shared game data into UserStorage, checks the API
 * version, and only then lets a tap move on to MainMenu or Login. GetGameData runs its requests
 * one after another and keeps each body only on a 200. It adds user, clan and notification
 * requests when a stored token is still valid. The downloadHasFinished flag is set only after the
 * version matches, and GotoLogin does nothing until then. Blink flashes the prompt text in
 * parallel.
 */
using System.Collections;
using Dalnolin.Http;
using Dalnolin.Params;
using Dalnolin.Utils;
using Newtonsoft.Json.Linq;
using Mgl;
using UnityEngine.SceneManagement;
using UnityEngine;
using UnityEngine.UI;

public class TapToStart : MonoBehaviour {

  private I18n i18n;
  public Text taptostart;
  private string tapToStartText;
  /// <summary>
  /// Stays false until the version check passes, and is set back to false when it fails.
  /// </summary>
  private bool downloadHasFinished = false;
  private UserStorage userStorage;
  public Text version;
  private Params paramaters;

  public void Start() {
    this.i18n = I18n.Instance;
    
    this.paramaters = new Params();
    this.userStorage = new UserStorage();
    this.tapToStartText = i18n.__("TapToStart").ToUpper();

    taptostart.text = i18n.__("Loading").ToUpper();
    // The download starts even when the device reports no internet connection; the alert only
    // informs the player.
    StartCoroutine(this.GetGameData());
    
    Screen.sleepTimeout = SleepTimeout.NeverSleep;
    this.version.text = "v" + this.paramaters.CurrentVersion;
    if(Application.internetReachability == NetworkReachability.NotReachable) {
      PopupConfirm.Show(i18n.__("Alert"), i18n.__("CheckInternetConnection") + ".");
    }

    StartCoroutine(Blink());
  }

  public IEnumerator GetGameData() {
    DalnolinHttp dalnolinHttp = new DalnolinHttp(new Http(), this.userStorage.Logout);
    Params paramaters = new Params();
    
		// Each response body is saved only from a 200 reply, so an error keeps what an earlier start
		// stored; later screens read these stores.
		yield return dalnolinHttp.Get(paramaters.ApiUrl + "/classes");
    if(dalnolinHttp.response.StatusCode == 200)
      this.userStorage.SaveClasses(dalnolinHttp.response.Body);

    yield return dalnolinHttp.Get(paramaters.ApiUrl + "/items");
    if(dalnolinHttp.response.StatusCode == 200)
      this.userStorage.SaveItems(dalnolinHttp.response.Body);

		yield return dalnolinHttp.Get(paramaters.ApiUrl + "/abilities");
		if(dalnolinHttp.response.StatusCode == 200)
		  this.userStorage.SaveAbilities(dalnolinHttp.response.Body);
    
		yield return dalnolinHttp.Get(paramaters.ApiUrl + "/shop/items");
    if(dalnolinHttp.response.StatusCode == 200)
      this.userStorage.SaveShopItems(dalnolinHttp.response.Body);
    
		yield return dalnolinHttp.Get(paramaters.ApiUrl + "/shop/abilities");
		if(dalnolinHttp.response.StatusCode == 200)
		  this.userStorage.SaveShopAbilities(dalnolinHttp.response.Body);
    
		yield return dalnolinHttp.Get(paramaters.ApiUrl + "/shop/arks");
    if(dalnolinHttp.response.StatusCode == 200)
      this.userStorage.SaveShopArks(dalnolinHttp.response.Body);

    yield return dalnolinHttp.Get(paramaters.ApiUrl + "/clans");
    if(dalnolinHttp.response.StatusCode == 200)
      this.userStorage.SaveClans(dalnolinHttp.response.Body);

    yield return dalnolinHttp.Get(paramaters.ApiUrl + "/utils/prices");
    if(dalnolinHttp.response.StatusCode == 200)
      this.userStorage.SavePrices(dalnolinHttp.response.Body);
    
    // User-specific data is requested only while the stored token is present and unexpired.
    if(this.IsLogged()) {
      yield return dalnolinHttp.Get(paramaters.ApiUrl + "/users");
      if(dalnolinHttp.response.StatusCode == 200) {
        this.userStorage.SaveUserInfo(dalnolinHttp.response.Body);
        JToken userInfo = JToken.Parse(dalnolinHttp.response.Body);
        bool hasCharacters = userInfo.SelectToken("characters").HasValues;
        // A user with an empty characters list is sent to SelectClass instead of waiting for a
        // tap.
        if(! hasCharacters) {
          SceneManager.LoadScene("SelectClass");
        }

        yield return dalnolinHttp.Get(paramaters.ApiUrl + "/clans");
        if(dalnolinHttp.response.StatusCode == 200)
          this.userStorage.SaveClans(dalnolinHttp.response.Body);
      }
			
      yield return dalnolinHttp.Get(paramaters.ApiUrl + "/notifications");
      if(dalnolinHttp.response.StatusCode == 200)
        this.userStorage.SaveNotifications(dalnolinHttp.response.Body);
    }
		
		// The prompt changes before the version check, so it can read "tap to start" while taps
		// still do nothing.
		this.taptostart.text = this.tapToStartText;

    yield return dalnolinHttp.Get(paramaters.ApiUrl + "/utils/version");
    if(dalnolinHttp.response.StatusCode != 200) {
      PopupConfirm.Show(i18n.__("Error"), i18n.__("InternalError"));
      this.taptostart.text = i18n.__("Error").ToUpper();
      yield break;
    }
    JToken version = JToken.Parse(dalnolinHttp.response.Body);

    int apiMajor = (int) version["major"];
    int apiMinor = (int) version["minor"];

    int requiredApiMajor = 0;
    int requiredApiMinor = 5;
    
    // This reduces to major != 0 or minor != 5. For example, an API at 0.5 passes, while 0.6 or
    // 1.5 fails and shows the update message.
    if(apiMajor != requiredApiMajor || (apiMajor == requiredApiMajor && apiMinor != requiredApiMinor)) {
      PopupConfirm.Show(i18n.__("Alert"), i18n.__("VersionError"));
      this.taptostart.text = i18n.__("PleaseUpdate");
      this.downloadHasFinished = false;
      yield break;
    }

		this.downloadHasFinished = true;

  }

  /// <summary>
  /// Ignores taps until GetGameData has completed with a matching version.
  /// </summary>
  public void GotoLogin() {
    if(this.downloadHasFinished) {
      if(this.IsLogged()) {
        SceneManager.LoadScene("MainMenu");
      } else {
        SceneManager.LoadScene("Login");
      }
    } 
  }

  private bool IsLogged() {
		// Logged in means a token is stored and the current time is before its stored expiration.
		return userStorage.RetrieveToken() != null && Dalnolin.Utils.Time.Now() < userStorage.RetrieveTokenExpiration();
  }

  /// <summary>
  /// Waits three seconds, then loops forever showing the prompt for one second and hiding it for
  /// 0.6 seconds.
  /// </summary>
  IEnumerator Blink () {
      yield return new WaitForSeconds (3);
      while (true) {
          taptostart.enabled = true;
          yield return new WaitForSeconds (1);
          taptostart.enabled = false;
          yield return new WaitForSeconds (0.6f);
      }
  }

}
