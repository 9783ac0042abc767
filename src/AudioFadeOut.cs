/*
 * Coroutine that lowers an AudioSource's volume by FadeSpeed per second each frame until it
 * reaches zero. It then stops the source and restores the starting volume.
 */
using UnityEngine;
using System.Collections;
public static class AudioFadeOut {

	public static IEnumerator FadeOut (AudioSource audioSource, float FadeSpeed) {
		float startVolume = audioSource.volume;

		while (audioSource.volume > 0) {
			audioSource.volume -= FadeSpeed * Time.deltaTime;

			yield return null;
		}

		audioSource.Stop ();
		audioSource.volume = startVolume;
	}
}
