/*
 * Loads a scene by name: "Main" loads directly, and any other name goes through the Loading scene,
 * which reads the name stored in Loading.ScenesName.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
public class ScenceChange : MonoBehaviour {

    // Use this for initialization
    void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}
    public void GotoNextScene(string scenename)
    {
        Loading.ScenesName = scenename;
        if (scenename != "Main")
            SceneManager.LoadScene("Loading");
        else
            SceneManager.LoadScene("Main");
    }
}
