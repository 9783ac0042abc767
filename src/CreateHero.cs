/*
 * Runs the hero-creation screen. On Start it reads the chosen class id, finds that class's name in
 * UserStorage, and shows its localized title and description along with the animator controller
 * for the current skin. The skin buttons flip the skin between 0 and 1 and reload the controller.
 * CreateNewHero sets the button caption to "..." and starts the CallCreateNewHero coroutine. That
 * coroutine validates the name, posts the new hero, refreshes the stored user and loads the next
 * scene. The caption saved in CreateHeroButtonText must be captured before the coroutine runs,
 * because its exit paths restore it.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Dalnolin;
using Dalnolin.Data;
using Dalnolin.Http;
using Dalnolin.Params;
using System.Collections.Generic;
using System.Collections;
using Dalnolin.Utils;
using System.Text.RegularExpressions;

public class CreateHero : MonoBehaviour
{
    [SerializeField] public Text HeroClassName;
    [SerializeField] public Text HeroNameTitle; 
    [SerializeField] public InputField HeroName; 
    [SerializeField] public Button CreateHeroButton; 
    [SerializeField] public Animator PlayerAnimator;
    [SerializeField] public Text HeroHistory;

    /// <summary>
    /// Set by SelectHeroFromSelectedClass from the stored class whose id matches, and used to build
    /// the animation path and the i18n keys.
    /// </summary>
    private string className;
    /// <summary>
    /// Class id copied once in Start and sent as classId with the create request.
    /// </summary>
    private string id;
    private string CreateHeroButtonText;
    /// <summary>
    /// Only ever 0 or 1, because both skin buttons flip it; it is also sent with the create
    /// request.
    /// </summary>
    private int skin = 0;
    private Mgl.I18n i18n;

    public void Start()
    {
        // The chosen class id comes from the static ClassIDHolder and is read once here.
        id = Dalnolin.Utils.ClassIDHolder.id;
        i18n = Mgl.I18n.Instance;
        CreateHeroButton.GetComponentInChildren<Text>().text = i18n.__("Create").ToUpper();
        HeroNameTitle.GetComponentInChildren<Text>().text = i18n.__("HeroNameTitle").ToUpper();
        // Called last because it needs the i18n instance and id assigned just above.
        SelectHeroFromSelectedClass();
    }

    public void CreateNewHero()
    {
        // A press while the request runs ("..." shown) is ignored, so no second hero is asked for.
        // The caption is saved before it becomes "..." so every path in CallCreateNewHero can put
        // it back.
        if (CreateHeroButton.GetComponentInChildren<Text>().text == "...")
        {
            return;
        }
        CreateHeroButtonText = CreateHeroButton.GetComponentInChildren<Text>().text;
        CreateHeroButton.GetComponentInChildren<Text>().text = "...";
        StartCoroutine(CallCreateNewHero());
    }

    public void SelectHeroFromSelectedClass()
    {
        UserStorage userStorage = new UserStorage();
        Class[] classes = userStorage.RetrieveClasses();
        // Linear search over the stored classes: the first class whose id equals the chosen id
        // supplies the name, and the loop stops there.
        foreach (Class d in classes)
        {
            if (d.id == this.id)
            {
                this.className = d.name;
                break;
            }
        }

        // For Izarian the next and previous skin buttons are deactivated, so skin stays 0.
        if(className.Equals("Izarian")){
            GameObject.Find("Button_Next_Hero").SetActive(false);
            GameObject.Find("Button_Previous_Hero").SetActive(false);
        }

        Animator animator = PlayerAnimator.GetComponent<Animator>();
        // The controller path is Animations/<class>/<skin>/Controller; for example, class Izarian
        // with skin 0 loads Animations/Izarian/0/Controller. The as-cast yields null if the loaded
        // asset is not a RuntimeAnimatorController.
        animator.runtimeAnimatorController = Resources.Load("Animations/" + className +"/"+ skin + "/Controller") as RuntimeAnimatorController;
        
        // The localization keys are the class name itself and the class name with Desc appended.
        HeroClassName.GetComponent<Text>().text = i18n.__(className).ToUpper();
        HeroHistory.GetComponent<Text>().text = i18n.__(className+"Desc").ToUpper();
    }

    public IEnumerator CallCreateNewHero()
    {

        string heroName = this.HeroName.text;
        Regex regexItem = new Regex("^[a-zA-Z0-9 ]*$");

        // A name must be 4 to 14 characters of ASCII letters, digits and spaces. "Hero 1" passes,
        // "Bob" is too short, and "Zoë" fails the pattern; a failing name sends no request.
        if (heroName.Length < 4 || 14 < heroName.Length || !regexItem.IsMatch(heroName))
        {
            PopupConfirm.Show(i18n.__("Error"), i18n.__("HeroLength"));
            CreateHeroButton.GetComponentInChildren<Text>().text = CreateHeroButtonText;
            yield break;
        }

        DalnolinHttp dalnolinHttp = new DalnolinHttp(new Http(), null);

        // The request body holds the typed name, the class id read in Start and the skin as a
        // string, serialized to JSON by Http.DictionaryToJson.
        Dictionary<string, string> data = new Dictionary<string, string>
    {
      {"name", HeroName.text},
      {"classId", id},
      {"skin", skin.ToString()}
    };

        Dalnolin.Params.Params paramaters = new Dalnolin.Params.Params();

        UserStorage userStorage = new UserStorage();

        // The coroutine waits for the POST to finish before reading dalnolinHttp.response, and the
        // caption is restored right after, whatever the status.
        yield return dalnolinHttp.Post(paramaters.ApiUrl + "/characters", Http.DictionaryToJson(data));
        CreateHeroButton.GetComponentInChildren<Text>().text = CreateHeroButtonText;

        // 201 means the hero was created; the user record is then fetched again so UserStorage
        // holds the new character list.
        if (dalnolinHttp.response.StatusCode == 201)
        {
            yield return dalnolinHttp.Get(paramaters.ApiUrl + "/users");
            if (dalnolinHttp.response.StatusCode == 200)
            {
                User user = userStorage.RetrieveUserInfo();
                bool existingHero = user.characters.Length > 0;
                // Storage is overwritten with the fresh /users body before the character count is
                // read back from it.
                userStorage.SaveUserInfo(dalnolinHttp.response.Body);

                // A user whose only character is the one just made goes to a tutorial match: the
                // Matching state is cleared and its type set to TUTORIAL before FindingMatch
                // loads. Users with more characters go to MainMenu.
                if (userStorage.RetrieveUserInfo().characters.Length == 1)
                {
                    Matching.gameData = null;
                    Matching.betAmount = null;
                    Matching.type = Matching.Type.TUTORIAL;
                    SceneManager.LoadScene("FindingMatch");
                    yield break;
                }

                SceneManager.LoadScene("MainMenu");
            }
            else
            {
                PopupConfirm.Show(i18n.__("Error"), i18n.__("InternalError"));
            }

            yield break;
        }
        else if (dalnolinHttp.response.StatusCode == 400)
        {
            // A 400 reply shows the same name-rule message as the local check.
            PopupConfirm.Show(i18n.__("Error"), i18n.__("HeroLength"));
            this.CreateHeroButton.GetComponentInChildren<Text>().text = CreateHeroButtonText;
            yield break;
        }
        else
        {
            // Any other status shows a generic internal error.
            PopupConfirm.Show(i18n.__("Error"), i18n.__("InternalError"));
            this.CreateHeroButton.GetComponentInChildren<Text>().text = CreateHeroButtonText;
            yield break;
        }
    }

    public void NextHero(){
        // Both skin buttons flip 0 to 1 and 1 to 0, then reload the controller for the new skin.
        this.skin = this.skin == 1 ? 0 : 1;
        Animator animator = PlayerAnimator.GetComponent<Animator>();
        animator.runtimeAnimatorController = Resources.Load("Animations/" + className +"/"+ skin + "/Controller") as RuntimeAnimatorController;
    }

    public void PreviousHero(){
        this.skin = this.skin == 0 ? 1 : 0;
        Animator animator = PlayerAnimator.GetComponent<Animator>();
        animator.runtimeAnimatorController = Resources.Load("Animations/" + className +"/"+ skin + "/Controller") as RuntimeAnimatorController;
    }

    public void GoBack()
    {
        // Returns to class selection without creating a hero.
        SceneManager.LoadScene("SelectClass");
    }


}
