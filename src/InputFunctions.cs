/*
 * Handles one player's controller actions. Each frame it caches the player position, finds this
 * player's default UI and the shared toggled canvas if they are missing, and turns the right
 * trigger of that player's controller into triggerDown. LootOrSphere spawns a hidden trigger
 * sphere tagged Loot for two seconds and, in sphere mode, also a colored egg for fifteen seconds.
 * ToggleSphereMode swaps modes and UIs while the trigger is held; otherwise it re-shows the
 * default UI.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class InputFunctions : MonoBehaviour {
    public GameObject PlayerGO;
    public bool spheremode;
    public GameObject defaultUI;
    public GameObject toggledUI;
    public Material eggMat;
    Vector3 PlayerPosition;

    bool triggered = false;
    bool triggerDown;
    float triggerFloat;
    Color colorChange;
    int screenshotNumber;




    // Start is called before the first frame update

    void Start() {


    }

    private void OnTriggerEnter(Collider other) {
        if (triggered != true) {
            if (other.tag.Equals("Loot")) {
                triggered = true;
            }
        }
    }

    private void OnTriggerExit(Collider other) {
        if (triggered != true) {
            if (other.tag.Equals("Loot")) {
                triggered = false;
            }
        }
    }

    void Update() {
        if (PlayerGO != null) {
            // Spawned spheres use this cached value, so they appear where the player was at the
            // last Update.
            PlayerPosition = PlayerGO.transform.position;

        }
        else {
            // With no player assigned, this object becomes the player, and its position is cached
            // from the next frame on.
            PlayerGO = this.gameObject;
        }

        if (defaultUI == null)
        {
            if (gameObject.GetComponent<ABC_MovementController>().playerNumber == TiltFive.PlayerIndex.One)
            {
                defaultUI = GameObject.Find("MushroomUI1").transform.GetChild(2).gameObject;
            }
            else if (gameObject.GetComponent<ABC_MovementController>().playerNumber == TiltFive.PlayerIndex.Two)
            {
                defaultUI = GameObject.Find("MushroomUI2").transform.GetChild(2).gameObject;
            }
        }

        if (toggledUI == null)
        {
            toggledUI = GameObject.Find("ToggledCanvas");
        }

        TiltFive.Input.TryGetTrigger(out triggerFloat, TiltFive.ControllerIndex.Right, gameObject.GetComponent<ABC_MovementController>().playerNumber);

        // Anything above 0.8 of full travel counts as held; the value is re-read each frame, so
        // triggerDown reflects the latest frame.
        if (triggerFloat > 0.8)
        {
            triggerDown = true;
        }
        else
        {
            triggerDown = false;
        }
    }

    IEnumerator LootStuff() {
        GameObject sphere = GameObject.CreatePrimitive(PrimitiveType.Sphere);
        sphere.transform.position = PlayerPosition;
        sphere.transform.localScale = new Vector3(3f, 3f, 3f);
        sphere.GetComponent<MeshRenderer>().enabled = false;
        sphere.tag = "Loot";


        sphere.GetComponent<Collider>().isTrigger = true;
        // The Rigidbody lets trigger events fire against colliders that have none of their own,
        // and turning gravity off keeps the sphere in place.
        sphere.AddComponent<Rigidbody>();
        sphere.GetComponent<Rigidbody>().useGravity = false;
        yield return new WaitForSeconds(2f);
        Destroy(sphere);
    }

    public void LootOrSphere() {
        StartCoroutine(LootStuff());
        if (spheremode) {
            StartCoroutine(SphereMode());
        }
    }

    public void ToggleSphereMode() {
        if (triggerDown == true)
        {
            spheremode = !spheremode;
            defaultUI.SetActive(!spheremode);
            toggledUI.SetActive(spheremode);
        }
        else
        {
            defaultUI.GetComponent<DestroyUI>().ShowMe();
        }

    }

    public void TakeScreenshot() {
        screenshotNumber++;
        string screenshotName = "Screenshot" + screenshotNumber;
        // The second argument is the supersize factor, so the image is saved at twice the screen
        // resolution; the counter starts at zero each run, so names begin again at Screenshot1.
        ScreenCapture.CaptureScreenshot(screenshotName + ".png", 2);
        Debug.Log("Printed" + screenshotName);

    }

    IEnumerator SphereMode() {
        GameObject sphere = GameObject.CreatePrimitive(PrimitiveType.Sphere);
        sphere.transform.position = PlayerPosition;
        sphere.transform.localScale = new Vector3(2f, 2.5f, 2f);
        sphere.tag = "Loot";

        Renderer rend = sphere.GetComponent<Renderer>();
        rend.material = eggMat;
        rend.material.color = Random.ColorHSV(0f, 1f, 0.2f, 0.7f, 0.5f, 0.8f);
        yield return new WaitForSeconds(15f);
        // Reading rend.material created a per-renderer material instance, so it is destroyed along
        // with the sphere.
        Destroy(rend.material);
        Destroy(sphere);
    }


    public void DebugText()
    {
        Debug.Log("Debug Happened");
    }
}
