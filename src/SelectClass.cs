/*
 * Returns from class selection to the MainMenu scene when GoBack is triggered.
 */
using Dalnolin.Http;
using Dalnolin.Params;
using Dalnolin.Utils;
using Mgl;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class SelectClass : MonoBehaviour
{
    public void GoBack()
    {
        SceneManager.LoadScene("MainMenu");
    }
}
