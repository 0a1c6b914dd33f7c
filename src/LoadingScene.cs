using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class LoadingScene : MonoBehaviour
{
    public GameObject LoadingScreen;
    // Start is called before the first frame update
    void Start()
    {
        StartCoroutine(LoadSceneAsync(1));
        
    }

    public void LoadScene(int sceneId)
    {

    }

    IEnumerator LoadSceneAsync (int sceneId)
    {
        // Starts loading the scene in the background; the coroutine ends after one frame without
        // waiting for completion.
        SceneManager.LoadSceneAsync(sceneId);
        yield return null;
    }


    // Update is called once per frame
    void Update()
    {
        
    }
}
