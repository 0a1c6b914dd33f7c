/*
 * Each frame, this copies a shared mushroom count from one named character. It also looks up this
 * player's counter text and the victory and death panels under the MushroomUI objects when they
 * are missing, and picks the jacket material by player number. When the state manager's health
 * reaches zero, it plays the death sound, shows both death panels after two seconds and reloads
 * the current scene after five. Victory shows both victory screens and reloads the scene after
 * five seconds.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using TMPro;

public class HealthOverride : MonoBehaviour {

    public ABC_StateManager Manager;

    public AudioSource lootAudio;
    public AudioSource victoryAudio;
    private bool dead = false;

    public int mushroomMax = 30;
    public int mushroomCurrent;
    public TextMeshPro mushroomTMPro;
    public GameObject VictoryScreen1;
    public GameObject VictoryScreen2;
    public GameObject DeathUICanvas1;
    public GameObject DeathUICanvas2;
    public GameObject This;
    public Material player1Color;
    public Material player2Color;
    public SkinnedMeshRenderer jacketObject;

    void Start() {


    }

    // Update is called once per frame
    void Update() {

        
        

        // Every instance reads the object named MultiplayerCharacter(Clone)(1), so both players
        // show the same count, and this Find runs every frame.
        mushroomCurrent = GameObject.Find("MultiplayerCharacter(Clone)(1)").GetComponent<HealthOverride>().mushroomCurrent;
        // The text is only written on frames after it has been found, so the first frame does the
        // lookup and the material swap without updating the count.
        if(mushroomTMPro == null)
        {
            if (gameObject.GetComponent<ABC_MovementController>().playerNumber == TiltFive.PlayerIndex.One)
            {
                mushroomTMPro = GameObject.Find("MushroomUI1").transform.GetChild(3).transform.GetChild(0).GetComponent<TextMeshPro>();
                jacketObject.material = player1Color;
                Debug.Log(mushroomTMPro.gameObject.name);
            }
            else
            {
                jacketObject.material = player2Color;
                mushroomTMPro = GameObject.Find("MushroomUI2").transform.GetChild(3).transform.GetChild(0).GetComponent<TextMeshPro>();
            }
        }
        else
        {
            mushroomTMPro.SetText(mushroomCurrent.ToString());
        }
        
        
        if(VictoryScreen1 == null)
        {
            VictoryScreen1 = GameObject.Find("MushroomUI1").transform.GetChild(6).gameObject;
           
        }

        if (VictoryScreen2 == null)
        {
            VictoryScreen2 = GameObject.Find("MushroomUI2").transform.GetChild(6).gameObject;

        }

        if (DeathUICanvas1 == null)
        {
            DeathUICanvas1 = GameObject.Find("MushroomUI1").transform.GetChild(5).gameObject;

        }

        if (DeathUICanvas2 == null)
        {
            DeathUICanvas2 = GameObject.Find("MushroomUI2").transform.GetChild(5).gameObject;

        }


        // DeathAudio sets dead, so the sound and both invokes are scheduled only on the first
        // frame where health is at or below zero.
        if (Manager.healthABC <= 0f && !dead)
        {
            DeathAudio();
            Invoke("DeathUI",2);
            Invoke("RestartLevel", 5);
        }

    }



    public void Victory() {

        if (victoryAudio != null) {
            victoryAudio.Play();
        }

        if (VictoryScreen1 != null)
        {
            VictoryScreen1.SetActive(true);
        }

        if(VictoryScreen2 != null)
        {
            VictoryScreen2.SetActive(true);
        }
        Debug.Log("Victory");
        Invoke("RestartLevel", 5);
    }

    void DeathUI() {
        DeathUICanvas1.SetActive(true);
        DeathUICanvas2.SetActive(true);
    }

    void DeathAudio() {
        dead = true;

        if (lootAudio != null) {
            lootAudio.Play();
        }
    }


    void RestartLevel() {
        SceneManager.LoadScene(SceneManager.GetActiveScene().name);
    }


}
