/*
 * Shows a leaderboard that switches between single players and clans. ShowRanking and ShowClans
 * each start a coroutine that fetches the list from the API, caches it in UserStorage on a 200,
 * reloads the current user, then rebuilds the grid from storage. Each row gets a 1-based position,
 * a shield sprite with distinct images for the top three, and a tint when the row is the current
 * user or a clan containing them. Start opens on the single-player ranking.
 */
using Dalnolin.Data;
using Dalnolin.Http;
using Dalnolin.Params;
using Dalnolin.Utils;
using i18n = Mgl.I18n;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using UnityEngine;
using UnityEngine.UI;

public class Ranking : MonoBehaviour
{
    public GameObject PanelRanking;
    public GridLayoutGroup Grid;
    public Text Title;
    i18n i18n;
    /// <summary>
    /// Set by each fetch coroutine before its Set method runs; the Set methods compare row ids
    /// against it.
    /// </summary>
    private User userInfo;

    public void Start()
    {
        i18n = i18n.Instance;
        ShowRanking();
    }

    public IEnumerator GetRankingData()
    {
        DalnolinHttp dalnolinHttp = new DalnolinHttp(new Http(), null);
        UserStorage userStorage = new UserStorage();
        Params paramaters = new Params();
        userInfo = userStorage.RetrieveUserInfo();
        yield return dalnolinHttp.Get(paramaters.ApiUrl + "/ranking");
        // The body is saved only on 200, then read back for display; an error keeps the last
        // ranking.
        if (dalnolinHttp.response.StatusCode == 200)
        {
            userStorage.SaveRanking(dalnolinHttp.response.Body);
        }
        SetRankingData();
    }

    public IEnumerator GetClansData()
    {
        DalnolinHttp dalnolinHttp = new DalnolinHttp(new Http(), null);
        UserStorage userStorage = new UserStorage();
        Params paramaters = new Params();
        userInfo = userStorage.RetrieveUserInfo();
        yield return dalnolinHttp.Get(paramaters.ApiUrl + "/clans");
        // As with the ranking, the clan cache is replaced only on a 200, so a failed request shows
        // the last stored clans.
        if (dalnolinHttp.response.StatusCode == 200)
        {
            userStorage.SaveClans(dalnolinHttp.response.Body);
        }
        SetClansData();
    }

    public void SetRankingData()
    {
        Title.text = i18n.__("Single");

        // Old rows are destroyed so switching views does not stack them; Destroy completes at the
        // end of the frame.
        foreach (Transform child in Grid.transform)
        {
            GameObject.Destroy(child.gameObject);
        }

        UserStorage userStorage = new UserStorage();
        Vector3 vector3 = new Vector3(1, 1, 1);
        UserShort[] usersRank = userStorage.RetrieveRanking();

        // Numbers rows 1, 2, 3 and so on in the order storage returns them.
        int position = 0;
        foreach (UserShort userRank in usersRank)
        {
            position++;

            GameObject rankingPrefab = Instantiate(PanelRanking, transform.position, Quaternion.identity);
            rankingPrefab.transform.Find("Username").GetComponent<Text>().text = userRank.username;
            // The rank string is itself used as the translation key.
            rankingPrefab.transform.Find("Rank").GetComponent<Text>().text = i18n.__(userRank.elo.rank);
            rankingPrefab.transform.Find("Hero Name").GetComponent<Text>().text = userRank.character.name;
            // GetClassName turns the class id into a class name, which is then translated; an
            // unknown id yields an empty name.
            rankingPrefab.transform.Find("Class").GetComponent<Text>().text = i18n.__(GetClassName(userRank.character.classId));
            rankingPrefab.transform.Find("Level").GetComponent<Text>().text = i18n.__("L") + ".";
            rankingPrefab.transform.Find("Level Number").GetComponent<Text>().text = userRank.character.exp.level.ToString();
            rankingPrefab.transform.Find("Position").GetComponent<Text>().text = position.ToString();
            rankingPrefab.transform.Find("Score").GetComponent<Text>().text = i18n.__("Score");
            rankingPrefab.transform.Find("Score Number").GetComponent<Text>().text = userRank.elo.current.ToString();
            rankingPrefab.transform.Find("Escudo").GetComponent<Image>().overrideSprite = Resources.Load<Sprite>("Images/UI/Ranking_X");

            // Every row first gets Ranking_X; positions 1 to 3 swap it for Ranking_1 to Ranking_3,
            // so the fourth row keeps Ranking_X.
            if (position < 4)
            {
                rankingPrefab.transform.Find("Escudo").GetComponent<Image>().overrideSprite = Resources.Load<Sprite>("Images/UI/Ranking_" + position);
            }

            rankingPrefab.transform.SetParent(Grid.transform);
            // Reparenting keeps world scale by default, so local scale is reset to 1.
            rankingPrefab.transform.localScale = vector3;

            if (userRank.id == userInfo.id)
            {
                // Tints the current user's row with RGBA 130, 142, 139 and alpha 133.
                rankingPrefab.transform.GetComponent<Image>().color = new Color32(130, 142, 139, 133);
            }
        }
    }

    public void SetClansData()
    {
        Title.text = i18n.__("Clans");

        foreach (Transform child in Grid.transform)
        {
            GameObject.Destroy(child.gameObject);
        }

        UserStorage userStorage = new UserStorage();
        Vector3 vector3 = new Vector3(1, 1, 1);
        Clan[] clansRank = userStorage.RetrieveClans();

        int position = 0;
        foreach (Clan clanRank in clansRank)
        {
            position++;

            GameObject rankingPrefab = Instantiate(PanelRanking, transform.position, Quaternion.identity);
            // Clan rows reuse the player layout: Hero Name holds the Members label, Class holds
            // the member count, and the rank and level fields are cleared.
            rankingPrefab.transform.Find("Username").GetComponent<Text>().text = clanRank.name;
            rankingPrefab.transform.Find("Rank").GetComponent<Text>().text = string.Empty;
            rankingPrefab.transform.Find("Hero Name").GetComponent<Text>().text = i18n.__("Members");
            rankingPrefab.transform.Find("Class").GetComponent<Text>().text = clanRank.members.Length.ToString();
            rankingPrefab.transform.Find("Level").GetComponent<Text>().text = string.Empty;
            rankingPrefab.transform.Find("Level Number").GetComponent<Text>().text = string.Empty;
            rankingPrefab.transform.Find("Position").GetComponent<Text>().text = position.ToString();
            rankingPrefab.transform.Find("Score").GetComponent<Text>().text = i18n.__("Score");
            rankingPrefab.transform.Find("Score Number").GetComponent<Text>().text = clanRank.elo.ToString();
            rankingPrefab.transform.Find("Escudo").GetComponent<Image>().overrideSprite = Resources.Load<Sprite>("Images/UI/Ranking_X");

            if (position < 4)
            {
                rankingPrefab.transform.Find("Escudo").GetComponent<Image>().overrideSprite = Resources.Load<Sprite>("Images/UI/Ranking_" + position);
            }

            rankingPrefab.transform.SetParent(Grid.transform);
            rankingPrefab.transform.localScale = vector3;

            // Highlights the clan if any member's id matches the current user; the break stops
            // after the first match.
            foreach (UserShort userShort in clanRank.members)
            {
                if (userShort.id == userInfo.id)
                {
                    rankingPrefab.transform.GetComponent<Image>().color = new Color32(130, 142, 139, 133);
                    break;
                }
            }
        }
    }

    public void GoBack()
    {
        SceneManager.LoadScene("MainMenu");
    }

    /// <summary>
    /// Linear search over the stored classes; returns the first matching name, or an empty string
    /// when none matches.
    /// </summary>
    public string GetClassName(string classId)
    {
        UserStorage userStorage = new UserStorage();
        Class[] classes = userStorage.RetrieveClasses();
        string classIdName = string.Empty;
        foreach (Class classInfo in classes)
        {
            if (classInfo.id == classId)
            {
                classIdName = classInfo.name;
                break;
            }
        }
        return classIdName;
    }

    /// <summary>
    /// Each call starts a fresh fetch and rebuild.
    /// </summary>
    public void ShowClans()
    {
        StartCoroutine(GetClansData());
    }

    public void ShowRanking()
    {
        StartCoroutine(GetRankingData());
    }
}
