/*
 * Hides the assigned popup object once, when the scene starts.
 */
using UnityEngine;
using UnityEngine.UI;



public class PopupHide: MonoBehaviour
{

    public GameObject PopupConfirm;

    void Start()
    {
        
        PopupConfirm.SetActive(false);
    }

    void Update() { }
}
