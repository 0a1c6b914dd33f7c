/*
 * On Awake, turns off vsync and caps the frame rate at 55 frames per second.
 */
using UnityEngine;
using UnityEngine.UI;

public class ForceFPS : MonoBehaviour {
    void Awake() {
        QualitySettings.vSyncCount = 0;
        Application.targetFrameRate = 55;
    }
}
