/*
 * Declares a component whose Start and Update methods do nothing.
 */
using UnityEngine;

public class PopupContainer: MonoBehaviour
{
    void Start() { }
    void Update() { }
}
