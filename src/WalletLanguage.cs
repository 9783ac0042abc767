/*
 * Sets the wallet screen's captions from the shared Mgl.I18n instance once in Start, so all six
 * Text fields must be assigned before the object first becomes active.
 */
using UnityEngine;
using UnityEngine.UI;
using Mgl;

public class WalletLanguage : MonoBehaviour
{
    
	private Mgl.I18n i18n;
    
	public Text PublicAddressTitle = null;
	public Text ShowSeedButtonText = null;
	public Text TextShowSeedPopup = null;
	public Text PasswordTitle = null;
	public Text DecryptSeedTitle = null;
	public Text Seed = null;
	// Use this for initialization
	void Start()
	{
		i18n = Mgl.I18n.Instance;
        
		PublicAddressTitle.text = i18n.__("PublicAddress");
		ShowSeedButtonText.text = i18n.__("ShowSeed");
		// The button and its popup share the ShowSeed key, so both show the same text.
		TextShowSeedPopup.text = i18n.__("ShowSeed");
		PasswordTitle.text = i18n.__("Password");
		DecryptSeedTitle.text = i18n.__("DecryptSeed");
		Seed.text = i18n.__("Seed");
	}
    
    
}
