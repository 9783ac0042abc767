/*
 * Keeps one music player alive across scenes. Each frame it stops the music when music is
 * disabled, restarts it outside the Game scene, and fades it out once on entering Game.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Dalnolin.Utils;

public class MusicMenu : MonoBehaviour
{
    private bool    faded;
    private float   volume;

    public void Awake()
    {
        GameObject[] musicObj = GameObject.FindGameObjectsWithTag("Music");
        // Destroy is deferred to the end of the frame, so the rest of Awake still runs on a copy
        // being removed.
        if (musicObj.Length > 1) {
            Destroy(this.gameObject);
        }
        volume = this.gameObject.GetComponent<AudioSource>().volume;
        DontDestroyOnLoad(this.gameObject);
    }

    // Update is called once per frame
    public void Update()
    {
        string[] names = new [] {
            "Game"
        };

        if (!SettingsStorage.IsMusicEnabled())
        {
            this.gameObject.GetComponent<AudioSource>().Stop();
            return;
        }

        if (SceneManager.GetActiveScene().name != "Game" && !this.gameObject.GetComponent<AudioSource>().isPlaying) {
            this.gameObject.GetComponent<AudioSource>().Play();
            // Resetting faded lets the next visit to Game fade again.
            faded = false;
        }

        foreach (var item in names)
        {
            if (SceneManager.GetActiveScene().name == item && !faded) {
                StartCoroutine(AudioFadeOut.FadeOut(this.gameObject.GetComponent<AudioSource>(), 0.3f));
                faded = true;
            }
        }
    }
}
