/*
 * Unity component whose Start coroutine fetches its RectTransform and GridLayoutGroup, then ends
 * without using them.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SIS {
    public class IAPContainer : MonoBehaviour {
        public int maxCellSizeX;
        public int maxCellSizeY;

        // Start is called before the first frame update
        public System.Collections.IEnumerator Start() {
            RectTransform rectTrans = GetComponent<RectTransform>();
            GridLayoutGroup grid = GetComponent<GridLayoutGroup>();

            // Ends the coroutine on its first step, so nothing waits a frame.
            yield break;
        }
    }
}
