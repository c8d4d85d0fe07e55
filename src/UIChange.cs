/*
 * Switches between full-screen panels: a cover fades in, the panel shown is swapped while it is
 * hidden, and the cover fades back out. Only panel 0 starts visible. Change runs the new panel's
 * start event at once and the old panel's end event only after the fade-out. Input to every panel
 * is blocked in between, and each new change kills the sequence still running.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
public class UIChange : MonoBehaviour
{
    [System.Serializable]
    public class UIElement
    {
        public CanvasGroup Scene;
        public UnityEvent StartEvent;
        public UnityEvent EndEvent;
    }
    public UIElement[] UIList;
    public CanvasGroup cover;
    /// <summary>
    /// Updated only when a fade-out completes, so a killed sequence never runs its end event.
    /// </summary>
    int oldID = 0;
    Sequence mySequence;
    // Use this for initialization
    private void Start()
    {
        for (int i = 1; i < UIList.Length; i++)
        {
            UIList[i].Scene.blocksRaycasts = false;
            UIList[i].Scene.alpha = 0;
            UIList[i].Scene.gameObject.SetActive(false) ;
        }
        cover.alpha = 1;
        mySequence = DOTween.Sequence();
        // The opening fade reveals panel 0 and then fires its start event.
        mySequence.Append(cover.DOFade(0, 0.8f)).OnComplete(() => {
            UIList[0].StartEvent.Invoke();
        });
    }
    public void Change(int ID)
    {        
        // Asking for the current panel does nothing, unless a change is still running.
        if (oldID != ID || mySequence.IsActive())
        {
            UIList[ID].Scene.gameObject.SetActive(true);
            UIList[ID].StartEvent.Invoke();
            cover.blocksRaycasts = true;
            for (int i = 0; i < UIList.Length; i++)            
                UIList[i].Scene.blocksRaycasts = false;            
            // The new fade starts from whatever alpha the killed sequence left, still taking the
            // full 0.5 s.
            mySequence.Kill();
            mySequence = DOTween.Sequence();
            mySequence.Append(cover.DOFade(1, 0.5f).OnComplete(() => {
                for (int i = 0; i < UIList.Length; i++)
                {
                    UIList[i].Scene.alpha = 0;
                }
                UIList[ID].Scene.alpha = 1;
            })).Append(cover.DOFade(0, 0.5f).OnComplete(() => {
                if (oldID != ID)
                {
                    UIList[oldID].EndEvent.Invoke();
                    oldID = ID;
                }

                UIList[ID].Scene.blocksRaycasts = true;
                cover.blocksRaycasts = false;
            }));
        }
    }
}
