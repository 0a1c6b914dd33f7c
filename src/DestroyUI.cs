/*
 * Shows a UI object for a limited time and then hides it. Start shows it for initialWaitTime.
 * Later ShowMe calls toggle it and hide it after triggeredWaitTime, and they are ignored while the
 * sibling Redundant component is active. Redundant also calls HideMe from outside.
 */
using UnityEngine;

public class DestroyUI : MonoBehaviour
{
    public GameObject UI;
    public float initialWaitTime = 30f;
    public float triggeredWaitTime = 10f;
    bool active;

    // Start is called before the first frame update
    void Start()
    {
        
        initialShowMe();
        Debug.Log(active);
    }

    public void initialShowMe()
    {
        if (active == false)
        {
            active = true;
            UI.SetActive(true);
            // Cancelling first drops any pending hide, so only the new timer decides when the UI
            // disappears.
            CancelInvoke("HideMe");
            Invoke("HideMe", initialWaitTime);
        }
        else
        {
            UI.SetActive(false);
            active = false;
        }

    }

    public void ShowMe()
    {
        if (gameObject.transform.parent.GetComponentInChildren<Redundant>().active == false)
        {
            if (active == false)
            {
                active = true;
                UI.SetActive(true);
                CancelInvoke("HideMe");
                Invoke("HideMe", triggeredWaitTime);
            }
            else
            {
                UI.SetActive(false);
                active = false;
            }
        }
    }


    public void HideMe()
    {
        active = false;
        UI.SetActive(false);
        
    }





}
