/*
 * Shows a framed photo of a newly met unit with its localized name and description, rendered live
 * into a texture. Init must run before the GameObject is enabled, since OnEnable builds the photo
 * from the prefab, content holder, angle and offsets that Init picks for boss or regular units.
 * OnEnable moves the chosen pixel content under the shared zombiepedia camera and requests a
 * render into a new texture. OnDisable undoes each of these steps so the camera and its content
 * holder are free for the next user.
 */
using UnityEngine;
using UnityEngine.UI;

public class NewUnitFotoMenu : WindowMenu
{
    [SerializeField]
    private ZP_foto fotoPrefab;

    [SerializeField]
    private ZP_foto fotoBigPrefab;

    [SerializeField]
    private TextV2 titleLabel;

    [SerializeField]
    private TextV2 zombieNameLabel;

    [SerializeField]
    private TextV2 buttonOkLabel;

    [SerializeField]
    private Button buttonOk;

    [SerializeField]
    private RectTransform pixelContentHolder;

    [SerializeField]
    private RectTransform pixelContentSmall;

    [SerializeField]
    private RectTransform pixelContentBig;

    [SerializeField]
    private RawImage fotoHolder;

    [SerializeField]
    private RectTransform descriptionHolder;

    [SerializeField]
    private TextV2 description;

    private ZP_foto fotoInstance;

    private ZP_foto usingPrefab;

    /// <summary>
    /// Unit set by Init; OnEnable passes it to the photo's init info.
    /// </summary>
    private CreatureTemplate.CreatureType unit;

    private RenderTexture fotoTexture;

    private RectTransform usingContent;

    private Color32 usingBottomShadowColor;

    private float usingAngle;

    private Vector2 usingContentOffset;

    private Vector2 usingDescriptionOffset;

    protected override void Awake()
    {
        base.Awake();
        FadeImage.color = Colors.FadeBlack;
        UseIndependentUpdate = true;
        buttonOk.onClick.AddListener(OnButtonOkClicked);
    }

    public void Init(CreatureTemplate.CreatureType unit)
    {
        this.unit = unit;
        titleLabel.text = LocalizationManager.Instance.Get("gui.menu.newUnitFoto.title");
        zombieNameLabel.text = LocalizationManager.Instance.Get("zombiepedia.unit.name." + unit.ToString());
        buttonOkLabel.text = LocalizationManager.Instance.Get("gui.btn.ok");
        description.text = LocalizationManager.Instance.Get("zombiepedia.unit.descr." + unit.ToString());
        pixelContentSmall.gameObject.SetActive(false);
        pixelContentBig.gameObject.SetActive(false);
        // Bosses get the big photo prefab, the big content holder and their own shadow colour,
        // tilt and offsets; every other unit gets the small set.
        bool isBoss = UnitsManager.IsBoss(unit);
        if (isBoss)
        {
            usingPrefab = fotoBigPrefab;
            usingContent = pixelContentBig;
            usingBottomShadowColor = new Color32(31, 21, 10, 255);
            usingAngle = 1.7f;
            usingContentOffset = new Vector2(-107f, -77f);
            usingDescriptionOffset = new Vector2(100f, 5f);
        }
        else
        {
            usingPrefab = fotoPrefab;
            usingContent = pixelContentSmall;
            usingBottomShadowColor = new Color32(109, 109, 109, 255);
            usingAngle = -5f;
            usingContentOffset = new Vector2(-113f, -40f);
            usingDescriptionOffset = new Vector2(71f, 5f);
        }
        // Opening this menu counts as having seen the unit in the zombiepedia.
        ZombiepediaManager.Instance.MarkUnitAsVisited(unit);
    }

    public override void Show()
    {
        base.Show();
        SoundManager.Instance.TryPlayOn<SoundsCommon>(delegate (SoundsCommon m)
        {
            m.MenuShow();
        });
    }

    private void OnEnable()
    {
        // Relies on Init having already set usingPrefab and usingContent; a fresh photo is created
        // on each enable and destroyed in OnDisable.
        fotoInstance = Object.Instantiate(usingPrefab);
        fotoInstance.transform.SetParent(usingContent, worldPositionStays: false);
        fotoInstance.transform.Rotate(Vector3.forward, usingAngle);
        ZP_foto obj = fotoInstance;
        ZombiepediaInitInfo zombiepediaInitInfo = new ZombiepediaInitInfo();
        zombiepediaInitInfo.UnitType = unit;
        obj.Init(zombiepediaInitInfo);
        fotoInstance.ShadowRight.gameObject.SetActive(value: false);
        fotoInstance.ShadowBottom.color = usingBottomShadowColor;
        fotoInstance.Staple.gameObject.SetActive(value: true);
        ZombiepediaCamera zombiepediaCamera = GameController.Instance.ZombiepediaCamera;
        // Orthographic size is half the view height, so 128 gives a 256-unit-tall view that maps
        // one unit to one pixel of the 256x256 texture below.
        zombiepediaCamera.Camera.orthographicSize = 128f;
        fotoTexture = ZombiepediaScriptable.MakeTexture("FotoTexture", 256, 256);
        usingContent.gameObject.SetActive(value: true);
        // Parents the content under the camera's holder so the camera sees it; OnDisable moves it
        // back to pixelContentHolder.
        usingContent.transform.SetParent(zombiepediaCamera.ContentHolder.transform, worldPositionStays: false);
        // The render is requested before the texture is assigned to fotoHolder, and the RawImage
        // then sizes itself to the texture's 256x256.
        zombiepediaCamera.CallDelayedRender(fotoTexture);
        (usingContent.transform as RectTransform).anchoredPosition = usingContentOffset;
        fotoHolder.texture = fotoTexture;
        fotoHolder.SetNativeSize();
        descriptionHolder.anchoredPosition = usingDescriptionOffset;
    }

    private void OnDisable()
    {
        // The RawImage drops the texture before its contents are discarded and the field cleared.
        fotoHolder.texture = null;
        usingContent.gameObject.SetActive(value: false);
        usingContent.transform.SetParent(pixelContentHolder, worldPositionStays: false);
        Object.Destroy(fotoInstance.gameObject);
        fotoTexture.DiscardContents();
        fotoTexture = null;
        // GameController may already be gone when this runs during teardown, so the camera is
        // cleaned only if it still exists.
        if (GameController.Instance != null)
        {
            GameController.Instance.ZombiepediaCamera.Clean();
        }
        Game.Instance.UnloadUnusedAssetsInNextFrame();
    }

    private void OnButtonOkClicked()
    {
        // The OK button plays the same show sound as opening, then asks the owner to close the
        // menu.
        SoundManager.Instance.TryPlayOn<SoundsCommon>(delegate (SoundsCommon m)
        {
            m.MenuShow();
        });
        RaiseMenuClosed();
    }
}
