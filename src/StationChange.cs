/*
 * Manages station selection. Change either highlights one station, hiding the others and tweening
 * it to the matching Center transform's position and scale, or resets every station to its origin
 * and shows the road. ID holds the selection, with -1 meaning none, and together with the static
 * ARfound flag it sets the animator's "ON" state. The script also slides the station panel and
 * opens or closes numbered info windows behind a fading cover.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
public class StationChange : MonoBehaviour {
    public GameObject[] Station;
    public GameObject Road;
    public Image[] btnimage;
    public RectTransform StationUI;
    public Image[] Textimg;
    public Color[] colors;
    public Transform[] Center;
    int ID = -1;
    public Transform Windowspar;
    public CanvasGroup MessageCG;
    public CanvasGroup cover;
    public Animator Ani;
    public static bool ARfound = false;
    public TouchControl2 touch;
    public Scrollbar scrollbar;
    // Use this for initialization
    void Start () {
		
	}
    public void Open_URL()
    {
        Application.OpenURL("http://files.example/download/app/Map.jpg");
    }
    public void Windowshow(int id)
    {
        cover.blocksRaycasts = true;
        Windowspar.DOKill();
        if (id == -1)
        {
            cover.DOFade(0, 0.3f);
            MessageCG.blocksRaycasts = false;
            Windowspar.DOScale(0, 0.3f).OnComplete(delegate ()
            {
                touch.ARscene = true;
                cover.blocksRaycasts = false;
                // The loop starts at 1, so the first child window stays active after closing.
                for (int i = 1; i < Windowspar.childCount; i++)
                {
                    Windowspar.GetChild(i).gameObject.SetActive(false);
                }
            });
        }
        else
        {
            touch.ARscene = false;
            cover.DOFade(0.7f, 0.3f);
            // The cover blocks clicks until the opening scale finishes; after that, the message
            // group takes over input.
            Windowspar.GetChild(id).gameObject.SetActive(true);
            Windowspar.DOScale(1, 0.3f).OnComplete(delegate () {
                MessageCG.blocksRaycasts = true;
                cover.blocksRaycasts = false;
            });
        }
    }
  
    public void UIshow(bool show)
    {
        if (show)
        {
            StationUI.DOAnchorPosY(0, 0.25f);
        }
        else
        {
            // Slides the panel down by its own height; for example, a height of 200 moves it to y
            // -200.
            StationUI.DOAnchorPosY(-StationUI.sizeDelta.y, 0.25f);
        }
    }
    public void AniCheck()
    {
        if (ARfound == false && ID == -1)
        {
            Ani.SetBool("ON", true);
        }
        else
        {
            Ani.SetBool("ON", false);
        }
    }
    public void Change(int id)
    {
      
        // Choosing the station that is already selected, or passing -1, returns to the view of all
        // stations.
        if(id==-1 ||ID==id)
        {
            Road.SetActive(true);
            for(int i = 0;i < Station.Length;i++)
            {  
                // Textimg and btnimage are indexed in step with Station, so they must be at least
                // as long.
                Textimg[i].color = colors[0];
                Station[i].transform.DOLocalMove(Vector3.zero, 0.5f);
                Station[i].transform.DOScale(Vector3.one, 0.5f);
                Station[i].SetActive(true);
                btnimage[i].enabled = false;
               
            }
            ID = -1;
            if (ARfound == false)
            {
                Ani.SetBool("ON", true);
            }
            else
            {
                Ani.SetBool("ON", false);
            }
        }
        else
        {
            Road.SetActive(false);
            Ani.SetBool("ON", false);
            for (int i = 0; i < Station.Length; i++)
            {

                Station[i].SetActive(false);
            }
            // The previous selection is tweened back to its origin even though it was just hidden,
            // so it is in place when shown again.
            if (ID != -1)
            {
                Textimg[ID].color = colors[0];
                Station[ID].transform.DOScale(Vector3.one, 0.5f);
                Station[ID].transform.DOLocalMove(Vector3.zero, 0.5f);
                btnimage[ID].enabled = false; 
            }
            Textimg[id].color = colors[1];
            // Example: Change(2) with ID 0 resets station 0, colours label 2 with colors[1], and
            // moves and scales station 2 to Center[2].
            Station[id].transform.DOScale(Center[id].localScale, 0.5f);
            Station[id].transform.DOLocalMove(Center[id].localPosition, 0.5f);
            Station[id].SetActive(true);
            btnimage[id].enabled = true;
            ID = id;
        }
    }
}
