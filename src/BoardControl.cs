using UnityEngine;


public abstract class BoardControl : MonoBehaviour {
    public MultiplayerController mc;
    // Start is called before the first frame update
    void Start() {
        // Needs a scene object named MultiplayerController carrying that component when Start
        // runs.
        mc = GameObject.Find("MultiplayerController").GetComponent<MultiplayerController>();
    }

}
