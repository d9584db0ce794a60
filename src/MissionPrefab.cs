/*
 * Places a mission marker on the map and sets its look from the mission storage: the cell tint,
 * star row, icon and additional label depend on the stars earned and the mission type. InitMission
 * runs the base placement first, then loads the mission and sets the visuals, and ends by deciding
 * whether the start-mission tutorial balloon points at this marker. Color updates repeat the
 * balloon check, and AnimateStars plays a short star drop-in that callers can wait on as a
 * coroutine.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using Valdavio;

public class MissionPrefab : SpecialMapObject {
    #region Private static fields
    
    /// <summary>
    /// Tint for missions with zero earned stars; any other star count uses the passed tint below.
    /// </summary>
    private static readonly Color ColorMissionNew = new Color32(209, 51, 4, 153);
    
    private static readonly Color ColorMissionPassed = new Color32(255, 255, 0, 51);
    
    #endregion

    #region Private serialized fields

    [SerializeField]
    private EmptyStar stars;

    [SerializeField]
    private SpriteRenderer missionCell;

    [SerializeField]
    private Canvas skull;

    [SerializeField]
    private Image image;
    
    #endregion

    #region Private fields

    private MissionInfo missionInfo;
    
    #endregion

    #region Public properties

    public int MissionId { get; private set; }
    
    #endregion

    #region Interface
    
    /// <summary>
    /// Инициализация номера миссии.
    /// </summary>
    /// <param name="missionId">Mission identifier.</param>
    public void InitMission(Vector2 mapPosition, Transform parent, Cell.Color cellColor, int missionId) {
        // Init calls the virtual UpdateByColor, which reaches CheckTutorialBalloon while
        // missionInfo is still unset, so the null check there skips the balloon; the call at the
        // end of this method repeats the check once the mission is loaded.
        Init(mapPosition, parent, cellColor);
        
        MissionId = missionId;

        missionInfo = MissionsStorage.Instance.GetMission(missionId);
        int stars = MissionsStorage.Instance.GetMissionData(missionId, true).Stars;
        missionCell.color = stars != 0 ? ColorMissionPassed : ColorMissionNew;

        var isAdditional = missionInfo.IsAdditional;
        var mission = MissionsStorage.Instance.IsBossMission(missionInfo);
        this.stars.Init(stars, mission);
        skull.gameObject.SetActive(false);
        // Unpassed missions get an icon chosen in this order: boss first, then missions that need
        // stars to unlock, otherwise the default, so a boss mission with UnlockStars 3 still gets
        // the boss icon.
        if (stars == 0) {
            string str;
            if (MissionsStorage.Instance.IsBossMission(missionInfo))
            {
                str = "skullMap";
            }
            else if (missionInfo.UnlockStars > 0)
            {
                str = "starsMap";
            }
            else
            {
                str = "zombiesMap";
            }
           
            image.sprite = MapController.Instance.SpriteHolderMissionIcons.GetSprite(str);
            skull.gameObject.SetActive(true);
            if (isAdditional)
            {
                // The label is only switched on here, never off.
                AdditLabel.gameObject.SetActive(true);
            }
        }

        CheckTutorialBalloon();
    }
    
    /// <summary>
    /// Hides the stars.
    /// </summary>
    public void HideStars() {
        stars.gameObject.SetActive(false);
    }

    /// <summary>
    /// Anim
    /// </summary>
    public IEnumerator AnimateStars()
    {
        stars.gameObject.SetActive(true);
        var pos = stars.transform.localPosition;
        // Each call restarts from 63, rises to 80 in 0.2 s, then settles at 72 after 0.3 s more,
        // so the yield returns about 0.5 s later.
        pos.y = 63;
        stars.transform.localPosition = pos;

        var seq = DOTween.Sequence();
        seq.Append(stars.transform.DOLocalMoveY(80f, 0.2f).SetEase(Ease.OutQuad));
        seq.Append(stars.transform.DOLocalMoveY(72f, 0.3f).SetEase(Ease.InOutQuad));
        yield return seq.WaitForCompletion();
    }

    #endregion

    #region Balloon callbacks

    private BalloonMessage tutorialBalloonMessage;
    BalloonMessage TutorialBalloonSpawner() {
        string message = LocalizationManager.Instance.Get("gui.map.tile.mission.tutorial");
        // The balloon spawns 75 units above the marker, offset by -20 on z.
        return MapController.Instance.BalloonMsgManager.SpawnBalloonAtMap(message, this.transform.position + new Vector3(0,75,-20), Corners.CornerType.Bottom);
    }

    void CheckTutorialBalloon() {

        bool show = false;
        TutorialStartMission tutorial = TutorialStorage.Instance.GetTutorialWithCounter("tutorialStartMissin") as TutorialStartMission;
        if (tutorial != null 
            && missionInfo != null 
            && gameObject.activeSelf 
            && !tutorial.Passed
            && tutorial.WaitingMission == missionInfo.Id) {
            show = true;
        }

       MapController.Instance.BalloonMsgManager.CheckBalloon(show, ref tutorialBalloonMessage, TutorialBalloonSpawner);
    }

    #endregion
    
    #region Overrides
    
    public override void UpdateByColor (Cell.Color cellColor) {
        // The base call runs first because it sets the active state that CheckTutorialBalloon
        // reads through activeSelf.
        base.UpdateByColor (cellColor);
        CheckTutorialBalloon();
    }

    #endregion
}
