/*
 * Runs the loading screen. A 2-second tween fills the progress bar and sets barok when done. On
 * Android builds whose data path contains ".obb", CheckSetUp copies each image-target file from
 * StreamingAssets to persistent storage, waits 3 s and for the bar, then opens the Main scene. On
 * other platforms, and on Android without ".obb", Main opens as soon as the bar finishes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using BelteMex.Tween;
using UnityEngine.UI;

public class ARFix : MonoBehaviour
{

    bool obbisok;

    private string nextScene = "Main";
    private string[] paths = new string[]
    {
          "Vuforia/Chiayi_Trainstation.dat",
           "Vuforia/Chiayi_Trainstation.xml",
    };

    public Text debug;
    void Start()
    {
        bargo();
    }

    private bool loading;
    void Update()
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            if (Application.dataPath.Contains(".obb"))
            {
                // obbisok makes the copy coroutine start only once, even though Update keeps
                // running.
                if (!obbisok)
                {
                    StartCoroutine(CheckSetUp());
                    obbisok = true;
                }
            }
            else if (!loading && barok)
            {
                StartApp();
            }
        }
        else
        {
            if (!loading)
            {
                if (barok)
                {
                    StartApp();
                }
            }
        }
    }
    public void StartApp()
    {
        loading = true;
        SceneManager.LoadScene(nextScene);
    }

    public IEnumerator CheckSetUp()
    {
        for (int i = 0; i < paths.Length; i++)
        {
            yield return StartCoroutine(PullStreamingAssetFromObb(paths[i]));
        }
        yield return new WaitForSeconds(3);
        while (!barok)
        {
            yield return new WaitForEndOfFrame();
        }
        StartApp();
    }
    bool replacefiles;
    public IEnumerator PullStreamingAssetFromObb(string sapath)
    {
        // A file already in persistent storage is skipped, so the copy happens once per install.
        // For example, "Vuforia/x.dat" is read from streamingAssetsPath + "/Vuforia/x.dat" and
        // written to persistentDataPath + "/Vuforia/x.dat".
        if (!File.Exists(Application.persistentDataPath + "/" + sapath) || replacefiles)
        {
            // On Android, StreamingAssets sit inside a compressed archive, so they are read
            // through WWW rather than File.
            WWW unpackerWWW = new WWW(Application.streamingAssetsPath + "/" + sapath);
            while (!unpackerWWW.isDone)
            {
                yield return null;
            }

            if (!string.IsNullOrEmpty(unpackerWWW.error))
            {
                Debug.Log("Error unpacking:" + unpackerWWW.error + " path: " + unpackerWWW.url);
                debug.text = "Error unpacking:" + unpackerWWW.error + " path: " + unpackerWWW.url;
                unpackerWWW.Dispose();
                // A failed file is reported in the debug text and skipped, and CheckSetUp still
                // goes on to the next path and the scene load.
                yield break;
            }
            Debug.Log("Extracting " + sapath + " to Persistant Data");
            // WriteAllBytes does not create folders, so the "Vuforia" subfolder is made first.
            if (!Directory.Exists(Path.GetDirectoryName(Application.persistentDataPath + "/" + sapath)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Application.persistentDataPath + "/" + sapath));
            }
            File.WriteAllBytes(Application.persistentDataPath + "/" + sapath, unpackerWWW.bytes);
            unpackerWWW.Dispose();
        }
        yield return 0;
    }

    public Image Bar;
    public Text loadText;
    TweenParameter tp2;
    private void bargo()
    {
        tp2 = TweenParameterExtension.CreateTween(this, 2f, delegate (object o, float t, RunState s)
        {
            SetLoadingPercentage((int)((t) * 100));
        }, TweenFunctionType.linear);
        tp2.StartTween();
        tp2.FinalAction = x =>
        {
            barok = true;
        };
    }
    bool barok;
    /// <summary>
    /// Maps 0 to 100 onto the image fill. For example, tween progress 0.5 gives 50, a fill of 0.5
    /// and the text "50%".
    /// </summary>
    private void SetLoadingPercentage(int value)
    {
        Bar.fillAmount = value / 100.0f;
        loadText.text = value.ToString() + "%";
    }
}
