/*
 * Spawns the PopupConfirm prefab from Resources, fills its upper-cased title and its message,
 * makes its Yes button destroy the popup, attaches it under the Canvas-tagged object and returns
 * the instance.
 */
using UnityEngine;
using UnityEngine.UI;
using Mgl;

public class PopupConfirm
{
    public static GameObject Show(string title, string text)
    {
        I18n i18n = I18n.Instance;
        GameObject PopupConfirm = (GameObject)GameObject.Instantiate(Resources.Load("PopupConfirm"), new Vector3(0, 0, 0), Quaternion.identity);
        GameObject Panel = PopupConfirm.transform.Find("Panel_Content").gameObject;
        Panel.transform.Find("Text_Popup_Title").GetComponent<Text>().text = title.ToUpper();
        Panel.transform.Find("Text_Popup").GetComponent<Text>().text = text;
        Panel.transform.parent.Find("Yes Button").GetComponent<Button>().onClick.AddListener(() => {
            Object.Destroy(PopupConfirm.gameObject);
        });
        // Passing false keeps the prefab's local layout instead of its world position.
        PopupConfirm.transform.SetParent(GameObject.FindGameObjectWithTag("Canvas").transform, false);
        return PopupConfirm;
    }
}
