/*
 * Attaches one black-smoke effect to a car part on demand. The first StartSmoke creates it from
 * whichever scene controller exists, as a child placed at the serialized offset. Later calls reuse
 * that instance, re-running Setup and turning IsPlaying back on. StopSmoke only pauses it.
 */
using UnityEngine;

public class CarPartSmoke : MonoBehaviour
{
    [SerializeField]
    private Vector3 offset;
    private FxBlackSmoke smoke;

    public void StartSmoke(FxBlackSmoke.SmokeSettings settings)
    {
        if (smoke != null)
        {
            smoke.Setup(settings);
            smoke.IsPlaying = true;
        }
        else
        {
            FxBlackSmoke smokePrefab = null;
            if (GameController.Instance != null)
            {
                smokePrefab = GameController.Instance.BattleEffects.FxBlackSmoke;
            }
            else if (MapController.Instance != null)
            {
                smokePrefab = MapController.Instance.FxBlackSmokePrefab;
            }
            else
            {
                Debug.LogError("Failed to start smoke: not found any controller with smoke prefab");
                // With no controller there is no prefab, so smoke stays null and the next
                // StartSmoke tries again.
                return;
            }

            smoke = Object.Instantiate(smokePrefab, transform, false);
            smoke.transform.localPosition = offset;
            smoke.Setup(settings);
        }
    }

    public void StopSmoke()
    {
        if (smoke != null)
        {
            smoke.IsPlaying = false;
        }
    }
}
