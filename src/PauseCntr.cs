/*
 * Each pauseToggle call flips between paused and running by hiding the player object and showing
 * the pause menu, or the reverse.
 */
using UnityEngine;

public class PauseCntr : MonoBehaviour
{
    public GameObject player;
    public GameObject pauseMenu;
    public bool isPaused = false;
    public int edgeCount = 0;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    public void pauseToggle()
    {
        Debug.Log("entered");
        // edgeCount rises on every call, whichever way the state flips.
        edgeCount++;
        if(isPaused == true)
        {
            isPaused = false;
            player.SetActive(true);
            pauseMenu.SetActive(false);
        }
        else
        {
            isPaused = true;
            player.SetActive(false);
            pauseMenu.SetActive(true);
        }
        Debug.Log("exited");

    }




}
