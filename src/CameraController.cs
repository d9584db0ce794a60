/*
 * Moves the camera's local position by the sum of two independent DOTween offsets: a ground-hit
 * shake and a short bullet-shot kick. Each tween writes only its own offset and then recomputes
 * the position, so the two effects overlap without overwriting each other.
 */
using DG.Tweening;
using UnityEngine;

public class CameraController : MonoBehaviour {
    private const int BulletShotLength = 4;
    private const float DurationForward = 0.016f;
    private const float DurationBack = 0.096f;

    public void ShakeOnGroundHit(float duration, int multiplier = 1) {
        if(shakeOnGroundHit != null) {
            // Restarting completes the old shake so its settled offset is applied before the new one
            // starts.
            TweenUtils.KillAndNull(ref shakeOnGroundHit, true);
        }

        // Strength is 2.5 on x and 5 on y times the multiplier, fading out. OnKill clears the
        // field, so a null field means no shake is running.
        shakeOnGroundHit = DOTween.Shake(() => currentGroundHitOffset, v => {
            currentGroundHitOffset = v;
            UpdatePosition();
        }, duration, new Vector3(2.5f, 5f, 0f) * multiplier, 20, 90, true).OnKill(() => shakeOnGroundHit = null);
    }

    public void ShakeOnBulletShot() {
        if(shakeOnBulletShot != null) {
            TweenUtils.KillAndNull(ref shakeOnBulletShot, false);
        }
        // The kick goes 4 units in a random direction within 0.016 s, then returns to zero over
        // 0.096 s. An interrupted kick is killed uncompleted, so the new one starts from the
        // leftover offset.
        float rad = UnityEngine.Random.Range(0, 2 * Mathf.PI);
        Vector3 to = new Vector3(Mathf.Cos(rad), Mathf.Sin(rad), 0f) * BulletShotLength;
        to += currentBulletShotOffset;
        shakeOnBulletShot = DOTween.Sequence()
            .Append(DOTween.To(() => currentBulletShotOffset, v => {
                currentBulletShotOffset = v;
                UpdatePosition();
            }, to, DurationForward))
            .Append(DOTween.To(() => to, v => {
                currentBulletShotOffset = v;
                UpdatePosition();
            }, default(Vector3), DurationBack))
            .OnKill(() => shakeOnBulletShot = null);
    }

    private void UpdatePosition() {
        transform.localPosition = currentGroundHitOffset + currentBulletShotOffset;
    }

    public void StopShake() {
        // Only the ground shake is stopped, completed so its final offset is applied; a running
        // bullet kick continues.
        TweenUtils.KillAndNull(ref shakeOnGroundHit, true);
    }

    public void OnDestroy() {
        StopShake();
        TweenUtils.KillAndNull(ref shakeOnBulletShot, true);
    }

    private Tween shakeOnGroundHit;
    private Tween shakeOnBulletShot;
    private Vector3 currentGroundHitOffset;
    private Vector3 currentBulletShotOffset;
}
