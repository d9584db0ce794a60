/*
 * Creates balloon messages from one prefab, either attached to a UI parent or placed on the map,
 * and keeps a single optional balloon in sync with a condition. SpawnBalloon offsets the balloon
 * from its parent by side, initializes it and can schedule closing. CheckBalloon uses a
 * caller-supplied spawner to create the referenced balloon or close it.
 */
using UnityEngine;

namespace Valdavio {
    public partial class BalloonMessageManager : MonoBehaviour {
        [SerializeField]
        private BalloonMessage prefabMessage;

        public BalloonMessage SpawnBalloon(string message, Transform parent, Corners.CornerType cornerType, bool closeOnClick = false, float overlap = float.MinValue, bool closeOnScroll = false, bool fitToScreen = false, float MsgDuration = 0f) {
            var balloon = Object.Instantiate(prefabMessage);
            // Without a parent, the balloon keeps its instantiated placement and gets no offset.
            if(parent != null) {
                var rectTransform = (RectTransform)balloon.transform;
                rectTransform.SetParent(parent, false);
                Vector2 centeredPosition;
                switch(cornerType) {
                    case Corners.CornerType.Left:
                        // An overlap of float.MinValue means the default offset is used: 3 for
                        // left, right and top, and 4 for bottom. Left and bottom offsets are
                        // negated; for example, Left with overlap 5 gives (-5, 0).
                        centeredPosition = new Vector2(-(overlap != float.MinValue ? overlap : 3f), 0f);
                    break;
                    case Corners.CornerType.Right:
                        centeredPosition = new Vector2(overlap != float.MinValue ? overlap : 3f, 0f);
                    break;
                    case Corners.CornerType.Bottom:
                        centeredPosition = new Vector2(0f, -(overlap != float.MinValue ? overlap : 4f));
                    break;
                    case Corners.CornerType.Top:
                    // Unknown corner types are placed like Top.
                    default:
                        centeredPosition = new Vector2(0f, overlap != float.MinValue ? overlap : 3f);
                    break;
                }

                rectTransform.anchoredPosition = centeredPosition;
            }
            balloon.Init(cornerType, message, closeOnClick, true, closeOnScroll, fitToScreen);
            // Zero or negative durations leave the balloon open until it is closed another way.
            if(MsgDuration > 0f)
                StartCoroutine(CoCloseAfter(balloon, MsgDuration));
            return balloon;
        }

        public BalloonMessage SpawnBalloonAtMap(string message, Vector3 position, Corners.CornerType cornerType) {
            var balloon = Object.Instantiate(prefabMessage);
            balloon.Init(cornerType, message, false, true, false, false);

            var rectTransform = (RectTransform)balloon.transform;
            // Position is set before parenting with worldPositionStays true, so the world position
            // survives SetParent.
            rectTransform.position = position;
            // For example, HUD zoom 2 and map scale factor 4 give a local scale of 0.5.
            var zoom = ScreenUtils.GetZoomForHUD() / MapController.Instance.ScaleFactor;
            rectTransform.localScale = new Vector3(zoom, zoom, 1f);
            rectTransform.SetParent(MapController.Instance.MapGUI, true);
            MapController.Instance.UpdateSiblingByZ(MapController.Instance.MapGUI);

            return balloon;
        }

        // Обновление сообщения
        public void CheckBalloon(bool needBalloon, ref BalloonMessage currentMessage, System.Func<BalloonMessage> balloonSpawner) {
            if(!needBalloon && currentMessage != null) {
                currentMessage.Close();
                currentMessage = null;
            }

            if(needBalloon && currentMessage == null)
                currentMessage = balloonSpawner();
        }
    }
}
