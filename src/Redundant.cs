/*
 * Shows the redundant object once, initialWaitTime seconds after Start, hides the sibling
 * DestroyUI panel at that moment, and hides itself five seconds later; while active,
 * DestroyUI.ShowMe does nothing.
 */
using UnityEngine;
using TiltFive;
public class Redundant : MonoBehaviour
{
    public GameObject redundant;
    public float initialWaitTime = 30f;
    public bool active;
    // Start is called before the first frame update
    void Start()
    {
        Invoke("ShowDelayed", initialWaitTime);
        Invoke("HideMe", (initialWaitTime + 5));
    }

    


    private void HideMe()
    {
        redundant.SetActive(false);
        active = false;
    }


    void ShowDelayed()
    {
        active = true;
        redundant.SetActive(true);
        gameObject.transform.parent.GetComponentInChildren<DestroyUI>().HideMe();
        
    }



}
