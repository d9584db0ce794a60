/*
 * Loading screen behind the ILoadScreen interface, driven by a presenter. Awake caches the full
 * progress-bar width and wires the button to the presenter, and SetProgress scales the bar from
 * that width. Show picks the progress-bar or no-bar section and can swap in a logo sprite from
 * MapController. The first Hide fades the screen out, and later hides close it at once. The
 * remaining members log UI images and load a logo from an asset bundle.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class LoadScreen : MonoBehaviour, ILoadScreen
{
    [SerializeField]
    private TextV2 loadingBarText;

    [SerializeField]
    private RectTransform progressBarRect;

    [SerializeField]
    private RectTransform loadingBar;

    [SerializeField]
    private Button button;

    [SerializeField]
    private TextV2 textButton;

    [SerializeField]
    private TextV2 debugText;

    [SerializeField]
    private SectionSelector sectionSelector;

    [SerializeField]
    private Animator slowLoadingAnimator;

    [SerializeField]
    private CanvasGroup canvasGroup;

    /// <summary>
    /// Full bar width read in Awake; SetProgress uses it as the width at progress 1.
    /// </summary>
    private float progressBarWidth;
    /// <summary>
    /// Only the first Hide fades; after that this stays false for the object's life.
    /// </summary>
    private bool willFade = true;
    public ILoadScreenPresenter Presenter { get; set; }

    bool ILoadScreen.IsDestroyed
    {
        // Unity's overloaded equality makes a destroyed component compare equal to null.
        get { return this == null; }
    }

    MonoBehaviour ILoadScreen.MonoBehaviour
    {
        get { return this; }
    }

    public Image logoImage;

    public Sprite logoSprite;


    private void Awake()
    {
         
        Debug.Log("LoadScreen.Awake::::::::::" + gameObject.name);
        progressBarWidth = progressBarRect.sizeDelta.x;
        button.onClick.AddListener(OnButtonClicked);
        // Debug text is shown only outside production builds.
        debugText.gameObject.SetActive(Game.IsProduction == false);

        slowLoadingAnimator.gameObject.SetActive(false);


        RecursiveAllObjs(transform);
    }

    /// <summary>
    /// 输出预设体给定父节点中的所有子对象
    /// </summary>
    /// <param name="parent"></param>
    public void RecursiveAllObjs(Transform parent)
    {

        Debug.Log("parent::::::::::" + parent.gameObject.name);
        // Walks depth first, logging each Image sprite and RawImage texture under parent.
        for (int i = 0; i < parent.childCount; i++)
        {
            Transform child = parent.GetChild(i);
            Component[] componentArr = child.GetComponents<Component>();
            foreach (Component com in componentArr)
            {
               
                // An exact match on the type name skips subclasses of RawImage and Image.
                if (com.GetType().ToString().Equals("UnityEngine.UI.RawImage"))
                {
                    RawImage rawImage = com as RawImage;
                    Debug.Log("component::::::" + com.gameObject.name + "      " + rawImage.texture + "        " + "UnityEngine.UI.RawImage");
                }
                if (com.GetType().ToString().Equals("UnityEngine.UI.Image"))
                {
                    UnityEngine.UI.Image image = com as UnityEngine.UI.Image;
                    Debug.Log("component::::::" + com.gameObject.name + "      " + image.sprite + "        " + "UnityEngine.UI.Image");
                }
            }

            if (child.childCount > 0)
            {
                RecursiveAllObjs(child);
            }

        }
    }

    /// <summary>
    /// Loads the bundle at streamingAssets/logo and takes the named texture. It wraps the texture
    /// in a full-size sprite with pivot (0,0) and assigns that sprite to logoImage. On a load error
    /// it only logs, and the current sprite stays.
    /// </summary>
    IEnumerator LoadLogoImage()
    {
            string logoPath = Application.streamingAssetsPath + "/logo";
            Debug.Log("path::::::::::" + logoPath);
            WWW loadAB = new WWW(logoPath);
            yield return loadAB;
            if (loadAB.error != null)
            {
                Debug.Log("loadab.error:::::::  ");
                Debug.Log(loadAB.error);
            }
            else
            {
                Debug.Log("LoadAsset:::::::::::::::");
                var fileBundle = loadAB.assetBundle.LoadAsset("logo_zwarfareDA");
                Debug.Log("asstBundleManiFest:::::::::::::::" + fileBundle);
                Texture2D tex = fileBundle as Texture2D;
                Debug.Log("Image:::::::::::::::" + tex);
                Sprite sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0, 0));

                RectTransform rectTransform = logoImage.transform.GetComponent<RectTransform>();
                Debug.Log("localPosition:::::::::::::::" + logoImage.transform.localPosition);
                Debug.Log("anchorMin:::::::::::::::" + rectTransform.anchorMin);
                Debug.Log("anchorMax:::::::::::::::" + rectTransform.anchorMax);
                logoImage.sprite = sprite;
        }
    }

    public void SetLogo(Sprite logo)
    {
        logoSprite = logo;
    }




    private void OnButtonClicked()
    {
        Presenter.OnButtonClicked();
    }

    void ILoadScreen.Show(bool withProgressBar)
    {
      
        ToggleElements(withProgressBar);

        // The Image is looked up by child path, and logoImage is replaced only when that child
        // exists.
        if (MapController.Instance.logoSprite != null)
        {
            Debug.Log("11111111111111");
            Transform sprite = transform.Find("SectionSelector/GroupWithProgressBar/Caption");
            if (sprite != null)
            {
                logoImage = sprite.transform.GetComponent<Image>();
                logoImage.sprite = MapController.Instance.logoSprite;
            }
        }
        gameObject.SetActive(true);
    }

    private void ToggleElements(bool withProgressBar)
    {
        // Section 0 holds the progress bar and section 1 does not.
        sectionSelector.ActiveSectionIndex = withProgressBar ? 0 : 1;

        slowLoadingAnimator.gameObject.SetActive(false);
    }

    void ILoadScreen.Hide()
    {
   
        if (willFade)
        {
            willFade = false;
            // Fades alpha to 0 over 0.75 seconds, then deactivates and puts alpha back to 1 so the
            // next Show is opaque.
            DOTween.To(() => canvasGroup.alpha, x => canvasGroup.alpha = x, 0f, 0.75f).OnComplete(() =>
            {
                gameObject.SetActive(false);
                canvasGroup.alpha = 1;
            });
        }
        else
        {
            gameObject.SetActive(false);
        }
    }

    void ILoadScreen.SetProgress(float progress)
    {
        // A progress within 0.0001 of 0.5 leaves the bar unchanged.
        if (Mathf.Abs(progress - 0.5f) < 0.0001)
        {
            return;
        }

        // For example, a full width of 400 and a progress of 0.25 give a bar 100 wide with its
        // height unchanged.
        loadingBar.sizeDelta = new Vector2(progressBarWidth * progress, loadingBar.sizeDelta.y);
    }

    void ILoadScreen.SetText(string text)
    {
        loadingBarText.text = text;
    }

    void ILoadScreen.SetDebugText(string text)
    {
        // Null clears the text; any other value is shown with a "#" prefix.
        if (text == null)
        {
            debugText.text = string.Empty;
            return;
        }

        debugText.text = "#" + text;
    }

    void ILoadScreen.SetButtonEnabled(bool enabled)
    {
        button.gameObject.SetActive(enabled);
    }

    void ILoadScreen.SetButtonText(string text)
    {
        textButton.text = text;
    }

    void ILoadScreen.SetSlowLoadingIndicatorVisible(bool visible)
    {
        slowLoadingAnimator.gameObject.SetActive(visible);

        // The animation is played only when the indicator is shown, and hiding just deactivates
        // it.
        if (visible)
        {
            slowLoadingAnimator.Play(ClipData.HashWhite);
        }
    }
}
