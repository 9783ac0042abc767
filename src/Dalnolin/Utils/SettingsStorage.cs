/*
 * Keeps music and voice toggles in PlayerPrefs as 1 or 0 and treats an unset key as enabled. The
 * static Music field mirrors the music setting.
 */
using UnityEngine;

namespace Dalnolin.Utils {
    public class SettingsStorage {
        public static bool Music = true;

        /// <summary>
        /// Flips the stored value, so the first call with no key saved turns music off.
        /// </summary>
        public static void EnableOrDisableMusic() {
            if(IsMusicEnabled()) {
                PlayerPrefs.SetInt("MusicEnabled", 0);
                Music = false;
            } else {
                PlayerPrefs.SetInt("MusicEnabled", 1);
                Music = true;
            }
        }

        public static bool IsMusicEnabled() {
            if(!PlayerPrefs.HasKey("MusicEnabled")) {
                return true;
            }
            // Music is refreshed only when the key exists. With no key it keeps its prior value,
            // which starts as true.
            Music = PlayerPrefs.GetInt("MusicEnabled") == 1 ? true : false;
            return Music;
        }

        /// <summary>
        /// Voices have no cached field and are read from PlayerPrefs on each call.
        /// </summary>
        public static void EnableOrDisableVoices() {
            if(AreVoicesEnabled()) {
                PlayerPrefs.SetInt("VoicesEnabled", 0);
            } else {
                PlayerPrefs.SetInt("VoicesEnabled", 1);
            }
        }

        public static bool AreVoicesEnabled() {
            if(!PlayerPrefs.HasKey("VoicesEnabled")) {
                return true;
            }
            return PlayerPrefs.GetInt("VoicesEnabled") == 1 ? true : false;
        }
    }
}
