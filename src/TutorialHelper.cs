/*
 * Runs a scripted tutorial by step number. Each Run call shows the popups and arrows for the
 * current step, then moves to the next step. Popups and arrows are prefabs loaded from Resources
 * and parented to the object tagged Canvas. Clicking one destroys it and runs its callback, and
 * the nested lambdas use this to chain one message after another. CanDoTurn checks a proposed turn
 * against the current step and shows a warning popup when it refuses.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Collections.Generic;
using System;
using Dalnolin.Data;

public class TutorialHelper {
	/// <summary>
	/// Counts Run calls from 0. Steps 2 and 3, and every step after 6, show nothing.
	/// </summary>
	private int step;
	/// <summary>
	/// Set at step 1 and used again at steps 4 and 5, so those steps depend on step 1 having run on
	/// this instance.
	/// </summary>
	private GameObject useStone;

	public int GetCurrentStep()
	{
		return step;
	}

	/// <summary>
	/// Blocks a turn and explains why. Before step 7 at least 10 energy is required, at step 2 at
	/// most 70, and at step 6 the stone must be active.
	/// </summary>
	public bool CanDoTurn(Ability ability, int energy, bool active) {
		// Checks run in order and stop at the first failure, so at step 2 a turn with under 10
		// energy gets the 10-energy message rather than the 70 one.
		if (step <= 6 && energy < 10)
		{
			ShowMessage("Energy", "UseMoreThan10Energy", () => {});
			return false;
		}
		if (step == 2 && energy > 70)
		{
			ShowMessage("Energy", "DontUseMoreThan70Energy", () => {});
			return false;
		}

		if (step == 6 && !active)
		{
			ShowMessage("Artifact", "ActivateArtifact", () => {});
			return false;
		}


		return true;
	}

	public IEnumerator Run()
	{
		// Each branch creates only the first popup. The others appear as earlier ones are clicked,
		// so Run finishes before the player has read them.
		if (step == 0)
		{
			ShowMessage("Welcome", "WelcomeToTheTurorial", () => {
				ShowMessageThenArrow("Abilities", "RightEnemyAbilities", GameObject.Find("Card Deck Enemy"), () => {
					ShowMessageThenArrow("Abilities", "LeftYourAbilities", GameObject.Find("Card Deck"), true, () => {
						ShowMessage("Abilities", "PickAbility", () => {});
					});
				});
			});
		}

		if (step == 1)
		{
			// GameObject.Find returns only active objects, so the reference is kept before hiding
			// to allow reactivation at step 4.
			useStone = GameObject.Find("Use Stone");
			useStone.SetActive(false);
			// Looks up card parts by child name. A missing name makes Find return null, and the
			// .gameObject access then throws.
			GameObject damageBody = GameObject.Find("PlayerOneCard").transform.Find("Damage Body").gameObject;
			GameObject skill = GameObject.Find("PlayerOneCard").transform.Find("Skill Body").gameObject;
			GameObject effects = GameObject.Find("PlayerOneCard").transform.Find("Description Body").Find("Description").gameObject;
			ShowMessageThenArrow("Damage", "AbilityDamage", damageBody, () => {
				ShowMessageThenArrow("Skill", "AbilitySkill", skill, true, () => {
					ShowMessageThenArrow("Effects", "AbilityEffects", effects, () => {
						ShowMessage("Attack", "SelectAmountEnergyAndAttack", () => {});
					});
				});
			});
		}

		if (step == 4)
		{
			// step is incremented only after this wait ends.
			yield return new WaitForSeconds(3f);
			useStone.SetActive(true);

			GameObject artifact = GameObject.Find("HUD").transform.Find("Panel").Find("Pocket_Frame").gameObject;
			ShowMessage("Enemy ability", "HighlitedUsedEnemyAbility", () => {
				ShowMessageThenArrow("Artifact", "ArtifactsExplanation", artifact, true, () => {
				});
			});
		}
		if (step == 5)
		{
			ShowMessageThenArrow("Artifact", "ActivateArtifact", useStone, () => {});
		}
		if (step == 6)
		{
			yield return new WaitForSeconds(6f);
			ShowMessage("YouGotThis", "KeepPlayingUntilWin", () => {});
		}

		// Advances once per Run call, including on steps that show nothing.
		step++;
	}

	private void ShowMessageThenArrow(string title, string text, GameObject gameObject, UnityAction onClose) {
		ShowMessageThenArrow(title, text, gameObject, false, onClose);
	}

	/// <summary>
	/// The arrow appears first, and its message is created only when the arrow is clicked. left
	/// chooses the mirrored arrow.
	/// </summary>
	private void ShowMessageThenArrow(string title, string text, GameObject gameObject, bool left, UnityAction onClose) {
		UnityAction arrowOnClose = () => {
			ShowMessage(title, text, onClose);
		};

		if (left) {
			ShowLeftArrow(gameObject, arrowOnClose);
		} else {
			ShowRightArrow(gameObject, arrowOnClose);
		}
	}

	/// <summary>
	/// Builds a right arrow, then mirrors its graphic with x scale -1 and moves it to the target's
	/// other side. For a target 200 wide and an arrow 80 wide, the offset is 200 + 80/4 = 220, so
	/// this arrow sits at x + 220 instead of x - 220.
	/// </summary>
	private GameObject ShowLeftArrow(GameObject gameObject, UnityAction onClose) {
		GameObject Arrow = ShowRightArrow(gameObject, onClose);
		Vector3 pos = gameObject.transform.position;
		Vector3 scale = Arrow.transform.GetChild(0).transform.GetChild(1).localScale;
		RectTransform arrowRect = (RectTransform) Arrow.transform.GetChild(0).transform.GetChild(1).transform;
		RectTransform objectRect = (RectTransform) gameObject.transform;
		pos.x += ((objectRect.rect.xMax - objectRect.rect.xMin) + ((arrowRect.rect.xMax - arrowRect.rect.xMin) / 4));
		scale.x = -1;

		Arrow.transform.GetChild(0).transform.GetChild(1).localScale = scale;
		Arrow.transform.GetChild(0).transform.GetChild(1).position = pos;

		return Arrow;
	}

	private GameObject ShowRightArrow(GameObject gameObject, UnityAction onClose) {
		Vector3 pos = gameObject.transform.position;
		RectTransform rect = (RectTransform) gameObject.transform;
		Vector3 normalizedPosition = Camera.main.WorldToViewportPoint(new Vector3(rect.rect.width, rect.rect.height, 0));
		// Instantiates the Arrow prefab at the origin. Only the second child of its first child is
		// positioned afterwards.
		GameObject Arrow = UnityEngine.Object.Instantiate(Resources.Load("Arrow"), new Vector3(0, 0, 0), Quaternion.identity) as GameObject;
		RectTransform arrowRect = (RectTransform) Arrow.transform.GetChild(0).transform.GetChild(1).transform;
		pos.x -= ((rect.rect.xMax - rect.rect.xMin) + ((arrowRect.rect.xMax - arrowRect.rect.xMin) / 4));
        // Passing false to SetParent keeps local values, so the arrow lays out relative to the
        // canvas.
        Arrow.transform.SetParent(GameObject.FindGameObjectWithTag("Canvas").transform, false);
		Arrow.transform.GetChild(0).transform.GetChild(1).position = pos;

		// The click destroys the whole arrow before it chains to onClose.
		Arrow.GetComponent<Button> ().onClick.AddListener (() => {
			UnityEngine.Object.Destroy (Arrow.gameObject);
			onClose();
		});
		return Arrow;
	}

	private GameObject ShowMessage(string title, string text, UnityAction onClose) {
		Mgl.I18n i18n = Mgl.I18n.Instance;
		// Reuses the PopupConfirm prefab with its Yes button hidden. The title is translated and
		// then uppercased, and a click on the root Button closes the popup.
		GameObject PopupConfirm = UnityEngine.Object.Instantiate(Resources.Load("PopupConfirm"), new Vector3(0, 0, 0), Quaternion.identity) as GameObject;
		GameObject contentPopup = PopupConfirm.transform.Find("Panel_Content").gameObject;
		contentPopup.transform.Find("Text_Popup_Title").GetComponent<Text>().text = i18n.__(title).ToUpper();
	  	contentPopup.transform.Find("Text_Popup").GetComponent<Text>().text = i18n.__(text);
		PopupConfirm.transform.Find("Yes Button").gameObject.SetActive(false);
        PopupConfirm.transform.SetParent(GameObject.FindGameObjectWithTag("Canvas").transform, false);
		PopupConfirm.GetComponent<Button> ().onClick.AddListener (() => {
			UnityEngine.Object.Destroy (PopupConfirm.gameObject);
			onClose();
		});
		return PopupConfirm;
	}
}
