/*
 * Turns a UI button into a reward action. Init stores the bar type and the image, then hooks the
 * click handler. Each click shows a video through YAdsController, and the video's completion
 * callback adds YAdsController.gold_value coins through MoneyManager. Awake requires
 * MenuManager.Instance to exist already, and OnDestroy kills any image-scale tween.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class BarButton : MonoBehaviour
{
    [SerializeField] private MenuManager.Bar barType;

    private Image scalingImage;
    private Tween tweenImageScale;
    private Image imageToScale;

    /// <summary>
    /// Fails fast when MenuManager has not set its instance yet, so a scene where this component
    /// wakes first throws instead of running on.
    /// </summary>
    private void Awake()
    {
        if (MenuManager.Instance == null)
            throw new System.Exception("MenuManager must be assigned before BarButton.Awake()");
    }

    public void Init(MenuManager.Bar barType, Image imageToScale)
    {
        this.barType = barType;
        this.imageToScale = imageToScale;
        Debug.Log("BarButton.Init::::::::::::::::::" + MoneyManager.Instance.Coins);
        // Init adds a listener on every call, so calling it twice on the same object makes one
        // click start two videos.
        GetComponent<Button>().onClick.AddListener(OnBarButtonClick);
    }

    private void PrepareScalingImage()
    {
        if (scalingImage == null)
        {
            scalingImage =
                Instantiate(CommonUIPrefabs.Instance.Image, imageToScale.transform, false);
            scalingImage.gameObject.name = imageToScale.gameObject.name + "_scale";
            scalingImage.sprite = imageToScale.sprite;
            scalingImage.SetNativeSize();
            scalingImage.gameObject.SetActive(true);
        }
        else
        {
            scalingImage.gameObject.SetActive(true);
            scalingImage.transform.localScale = Vector3.one;
        }

        imageToScale.enabled = false;
    }

    private void OnBarButtonClick()
    {
        Debug.Log("BarButton.OnBarButtonClick::::::::::::"+barType);
        YAdsController.ShowVideo(1,"金币不足的时候 弹出从商店获得金币 下面的获得按钮  1000金币",()=>{
            MoneyManager.Instance.AddCurrency(InGameCurrencies.Coins, YAdsController.gold_value);
        });
    }

    private void TweenComplete()
    {
        scalingImage.gameObject.SetActive(false);
        imageToScale.enabled = true;
    }

    private void OnDestroy()
    {
        TweenUtils.KillAndNull(ref tweenImageScale);
    }
}
