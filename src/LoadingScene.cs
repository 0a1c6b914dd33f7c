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
        // Starts loading build index 1 in the background; the coroutine ends after one frame
        // without waiting for completion.
        AsyncOperation operation = SceneManager.LoadSceneAsync(1);
        yield return null;
    }


    // Update is called once per frame
    void Update()
    {
        
    }
}
