/*
 * At start, fills the confirm-cancel popup's title, message and yes/no labels with translated
 * text, then deactivates the popup so it begins hidden.
 */
using UnityEngine;
using UnityEngine.UI;
using Mgl;


 public class PopupInit : MonoBehaviour {

    private I18n i18n;

    public GameObject PopupConfirmCancel;
    public Text popupmessage;
    public Text popupyes;
    public Text popupno;
    public Text popupmessagetitle;

    
     void Start()
    {

        i18n = I18n.Instance;
        popupmessagetitle.text = i18n.__("PopupMessageTitle");
        popupmessage.text = i18n.__("PopupMessage");
        popupyes.text = i18n.__("PopupYes");
        popupno.text = i18n.__("PopupNo");


        PopupConfirmCancel.SetActive(false);
    }

}
