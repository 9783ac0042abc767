/*
 * Fills each register form label with a translation from the shared Mgl.I18n instance once, when
 * Unity calls Start; every Text field must be assigned beforehand.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using Mgl;


public class RegisterLanguage : MonoBehaviour
{

    private Mgl.I18n i18n;
    
    public Text email = null;
    public Text username = null;
    public Text password = null;
    public Text repeatpassword = null;
    public Text register = null;
    // Use this for initialization

    void Start()
	{
		i18n = Mgl.I18n.Instance;

		email.text = i18n.__("Email");
		username.text = i18n.__("Username");
		password.text = i18n.__("Password");
		repeatpassword.text = i18n.__("RepeatPassword");
		// Only the button label is upper-cased; other translations are shown as returned.
		register.text = i18n.__("Register").ToUpper();
	}
}
