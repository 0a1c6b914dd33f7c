/*
 * Declares a component that also runs in edit mode; its only member is an empty constructor.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

[ExecuteInEditMode]
public class CheckForStandardAssets : MonoBehaviour {

    public CheckForStandardAssets() {
    }
}
