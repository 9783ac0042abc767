/*
 * Builds the class-selection grid with one clickable panel per stored class, padded with
 * placeholder panels up to eight slots. Clicking a panel runs SelectClass, which counts the spare
 * abilities usable by that class. If at least eight qualify and the first eight cost at most 120,
 * it stores the class id in ClassIDHolder and loads CreateHero; otherwise it shows an alert popup.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Collections.Generic;
using System;
using Mgl;
using Dalnolin.Data;
using Dalnolin.Utils;


public class GridClassesPrefab : MonoBehaviour
{
    public GameObject PanelClass;
    public GameObject PanelSoon;
    public GridLayoutGroup Grid;

    User user;
    I18n i18n;

    void Start()
    {
        // Must be set before GetAllTheClasses, which translates each class name.
        i18n = Mgl.I18n.Instance;
        GetAllTheClasses();
        UserStorage userStorage = new UserStorage();
        user = userStorage.RetrieveUserInfo();
    }
           
    private void GetAllTheClasses()
    {
        UserStorage userStorage = new UserStorage();
        Vector3 vector3 = new Vector3(1, 1, 1);


        Class[] characterClasses = userStorage.RetrieveClasses();

        foreach (Transform child in Grid.transform)
        {
            GameObject.Destroy(child.gameObject);
        }

        foreach (Class characterClass in characterClasses)
        {
            GameObject cClass = Instantiate(PanelClass, transform.position, Quaternion.identity);
            // Each foreach iteration has its own characterClass, so every button's lambda selects
            // its own class id.
            UnityEngine.Events.UnityAction aUnityAction = () => SelectClass(characterClass.id);
            cClass.GetComponent<Button>().onClick.AddListener(aUnityAction);

            Sprite valueSprite = Resources.Load<Sprite>("Images/Classes/" + characterClass.name + "_Hexagon");
            cClass.transform.GetChild(0).GetComponent<Image>().sprite = valueSprite;
            cClass.GetComponentInChildren<Text>().text = i18n.__(characterClass.name).ToUpper();

            cClass.transform.SetParent(Grid.transform);
            // SetParent keeps world position and scale by default, so local scale is reset to 1
            // afterwards.
            cClass.transform.localScale = vector3;
        }

        // Pads the grid to eight slots: with five classes, three placeholder panels are added;
        // with eight or more, none are.
        for (int i = characterClasses.Length; i < 8; i++)
        {
            GameObject cClass = Instantiate(PanelSoon, transform.position, Quaternion.identity);

            cClass.transform.SetParent(Grid.transform);
            cClass.transform.localScale = vector3;
        }
    }

    public void SelectClass(string id) {
        // Check the abilities the player has
        Dictionary<Ability, int> uniqueAbilitiesInCharacters = new Dictionary<Ability, int>();
        Dictionary<Ability, int> uniqueAbilitiesInOtherCharacters = new Dictionary<Ability, int>();
        List<Ability> abilities = new List<Ability>(user.abilities);
        abilities.Sort(delegate (Ability p, Ability q)
        {
            return p.cost.CompareTo(q.cost);
        });

        foreach (var ability in abilities)
        {
            if (uniqueAbilitiesInCharacters.ContainsKey(ability))
                uniqueAbilitiesInCharacters[ability] += 1;
            else
                uniqueAbilitiesInCharacters[ability] = 1;

            if (!uniqueAbilitiesInOtherCharacters.ContainsKey(ability))
            {
                uniqueAbilitiesInOtherCharacters[ability] = CountInOtherCharacters(ability);
            }
        }

        int length = 0, cost = 0;
        foreach (var ability in uniqueAbilitiesInCharacters.Keys) 
        {
            // An ability qualifies when the user owns more copies than their characters already
            // use and it needs level 1 or lower. Example: owned twice and used once by a character
            // gives 2 - 1 = 1, so it qualifies.
            if (uniqueAbilitiesInCharacters[ability] - uniqueAbilitiesInOtherCharacters[ability] >= 1 && ability.requiredLevel <= 1)
            {
                if (ability.characterClassId == null || ability.characterClassId == id)
                {
                    length += 1;
                    // Only the first eight qualifying abilities, in the dictionary's enumeration
                    // order, add to cost; length keeps counting past eight.
                    if (length <= 8)
                        cost += ability.cost;                 
                }                  
            }
        }

        if (length < 8) {
            PopupConfirm.Show(i18n.__("Alert"), i18n.__("NotEnoughAbilities"));
            return;
        }

        // Example: costs 10, 10, 15, 15, 15, 20, 20, 20 sum to 125, which exceeds 120 and blocks
        // the selection.
        if (cost > 120)
        {
            PopupConfirm.Show(i18n.__("Alert"), i18n.__("NotEnoughAbilitiesByCost"));
            return;
        }

        ClassIDHolder.id = id;
        SceneManager.LoadScene("CreateHero");
    }

    /// <summary>
    /// Matches by id across every ability of every character, so an id listed twice on one
    /// character counts twice.
    /// </summary>
    int CountInOtherCharacters(Ability ability) {
        int occurrences = 0;
        foreach (var userCharacter in user.characters)
        {
            foreach (Ability characterAbility in userCharacter.abilities)
            {
                if (characterAbility.id == ability.id)
                {
                    occurrences += 1;
                }
            }
        }
        return occurrences;
    }
}
