/*
 * When the scene starts, reads the stored user once and shows the back-to-menu button only if that
 * user already has at least one character; otherwise it hides it.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Dalnolin.Utils;

public class BackToMenuButtonPrefab : MonoBehaviour
{
    public GameObject BackToMenuButton;

    // Start is called before the first frame update
    void Start()
    {
        UserStorage userStorage = new UserStorage();
        Dalnolin.Data.User userInfo = userStorage.RetrieveUserInfo();

        bool hasCharacters = userInfo.characters.Length > 0; 
        if (!hasCharacters)
        {
            BackToMenuButton.gameObject.SetActive(false);
        } else {
            BackToMenuButton.gameObject.SetActive(true);
        }
    }
}
