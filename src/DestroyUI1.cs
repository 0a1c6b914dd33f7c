using UnityEngine;

public class DestroyUI1 : MonoBehaviour
{
    public GameObject UI;
    public float initialWaitTime = 5f;
    public float triggeredWaitTime = 10f;
    bool active = true;

    // Start is called before the first frame update
    void Start()
    {

        initialShowMe();
        Debug.Log(active);
    }

    // Update is called once per frame
    void Update()
    {
        // HideMe sets active back to true, so a hide is rescheduled every initialWaitTime seconds
        // and the panel stays hidden after the first.
        if (active)
        {
            Invoke("HideMe", initialWaitTime);
            active = false;
        }


    }

    public void initialShowMe()
    {
        UI.SetActive(true);
        Invoke("HideMe", initialWaitTime);
    }


    private void HideMe()
    {
        active = true;
        UI.SetActive(false);

    }

}
