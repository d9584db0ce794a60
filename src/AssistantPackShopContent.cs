/*
 * Base MonoBehaviour for a shop content panel. Init fetches an optional lights CanvasGroup, runs
 * the subclass setup hook, then creates an APshopContentController from the serialized info and
 * the bundle type a subclass maps from the requested content type. OnEnable and OnDisable switch
 * that controller on and off, and every switch-on also runs the refresh hook. PrepareToHide fades
 * the lights out.
 */
using UnityEngine;
using DG.Tweening;

public class AssistantPackShopContent : MonoBehaviour
{
    #region Enums

    public enum ContentType
    {
        none,
        /// <summary>
        /// valuePack is pinned to 8, so enum values already serialized as numbers keep their
        /// meaning.
        /// </summary>
        valuePack = 8
    }
    #endregion

    [System.Serializable]
    public class ShopContent_relation
    {
        [SerializeField] private ContentType contentType;
        [SerializeField] private AssistantPackShopContent content;

        public ContentType ContentType { get { return contentType; } }
        public AssistantPackShopContent Content { get { return content; } }
    }

    [SerializeField] APshopContentController.InitInfo info;
    [SerializeField] PrefabInstance prefabInstanceLights;

    protected APshopContentController ContentController { get; set; }
    protected APshopContentController.InitInfo InitInfo { get { return info; } }

    private CanvasGroup lights;

    public void Init(ContentType requireContentType)
    {
        if (prefabInstanceLights != null)
        {
            lights = prefabInstanceLights.GetInstance<CanvasGroup>();
        }

        CustomContentInit(requireContentType);

        ContentController = new APshopContentController();
        // GetShopBundleType runs after CustomContentInit, so subclass setup is done before the
        // bundle type is asked for.
        ContentController.Init(InitInfo, GetShopBundleType(requireContentType));

        // OnEnable may have run before Init while ContentController was still null, so an already
        // enabled component is switched on here.
        if (enabled == true)
            TryEnableController();
    }

    protected virtual void CustomContentInit(ContentType requireContentType)
    {

    }

    protected virtual void CustomContentRefresh()
    {

    }

    protected virtual Shop.ShopBundleType GetShopBundleType(ContentType requireContentType)
    {
        // Subclasses are expected to override this; the base throws, so the controller's Init is
        // never reached.
        throw new System.Exception("Can't get ShopBundleType for content " + requireContentType);
    }

    private void TryEnableController()
    {
        // The ControllerEnabled check keeps Enabled and the refresh from running twice in a row.
        if (ContentController != null && ContentController.ControllerEnabled == false)
        {
            ContentController.Enabled();
            CustomContentRefresh();
        }
    }

    private void TryDisableController()
    {
        if (ContentController != null && ContentController.ControllerEnabled == true)
        {
            ContentController.Disabled();
        }
    }

    protected void OnEnable()
    {
        TryEnableController();
    }

    protected void OnDisable()
    {
        TryDisableController();
    }

    public virtual void PrepareToHide()
    {
        // Fades the lights to transparent over 0.4 seconds, and does nothing if no lights prefab
        // was assigned.
        if (lights != null)
            lights.DOFade(0, .4f);
    }
}
