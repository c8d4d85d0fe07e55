/*
 * Shows load progress for the scene named in the static ScenesName. It loads that scene
 * asynchronously with activation held back, and counts the bar and percentage text up one percent
 * per frame toward the real progress. It then finishes at 100 and lets the scene activate.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
public class Loading : MonoBehaviour {
    public Image Bar;
    public Text loadText;
    public static string ScenesName;

    // Use this for initialization
    void Start () {
        StartCoroutine(DisplayLoadingScreen(ScenesName));
        
    }
    void Update ()
    {

    }
    private IEnumerator DisplayLoadingScreen(string sceneName)
    {
        Bar.fillAmount = 0;
        int displayProgress = 0;
        int toProgress = 0;
        AsyncOperation op = Application.LoadLevelAsync(sceneName);
        op.allowSceneActivation = false;
        // With activation disallowed, async progress stops at 0.9, so this loop ends there; for
        // example, progress 0.45 lets the display count up to 45 before the next check.
        while (op.progress < 0.9f)
        {
            toProgress = (int)(op.progress * 100);
            while (displayProgress < toProgress)
            {
                ++displayProgress;
                SetLoadingPercentage(displayProgress);
                yield return new WaitForEndOfFrame();
            }
            yield return new WaitForEndOfFrame();
        }

        toProgress = 100;
        while (displayProgress < toProgress)
        {
            ++displayProgress;
            SetLoadingPercentage(displayProgress);
            yield return new WaitForEndOfFrame();
        }

        op.allowSceneActivation = true;
    }
    private void SetLoadingPercentage(int value)
    {
        Bar.fillAmount =(value/100f) ;
        loadText.text = value.ToString() + "%";
    }

}
