/*
 * Declares an empty MonoBehaviour with no fields, methods or behavior.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class GridRankingPrefab : MonoBehaviour
{

}
