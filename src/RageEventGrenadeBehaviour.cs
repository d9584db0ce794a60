/*
 * Plays a grenade clip, then spawns an explosion area offset along the horizontal move direction;
 * a preview instead shows a static red cross at that spot.
 */
using System.Collections;
using UnityEngine;

public class RageEventGrenadeBehaviour : BaseBattleFx {
    public float MoveDirX { get; set; }
    protected override void Start() {
        base.Start();
        StartCoroutine(Animate());
    }

    public void SetupAsPreview() {
        Sprite.sprite = null;
        var cross = Instantiate(GameController.Instance.BattleEffects.RedCrossPrefab, Sprite.transform.parent, false);
        cross.transform.localScale = new Vector3(2f,2f,1f);

        transform.localPosition += GetExplosionOffset();
        // Removes only this component, leaving the object and its cross as a marker.
        Destroy(this);
    }

    Vector3 GetExplosionOffset() {
        // MoveDirX of 1 gives (148, 0, -85) and -1 gives (-148, 0, -85), so the blast lands ahead
        // of the throw.
        return new Vector3(MoveDirX * 148f, 0, -85f);
    }

    IEnumerator Animate() {
        while (!IsClipEnded()) {
            yield return WaitFor.FixedUpdate;
        }

        GameController.Instance.AoeTemplates.Spawn(Aoe.Template.RageEventGrenadeExplosion,
            transform.position + GetExplosionOffset());
        SoundManager.Instance.TryPlayOn<SoundsBattle>(m => m.PlayGrenadeBlast());

        Destroy(gameObject);
    }
}
