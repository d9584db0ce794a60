/*
 * A grenade effect that waits for its clip to end. It then spawns a grenade explosion 148 units
 * along MoveDirX and 85 lower on z, plays the blast sound and destroys itself.
 */
namespace ZaltaTor.Battle {
	using UnityEngine;
	using System.Collections;

	public class GrenadeBehaviour : BaseBattleFx {
		public float MoveDirX {
			get;
			set;
		}

		protected override void Start() {
			base.Start();
			StartCoroutine(Animate());
		}

		/// <summary>
		/// Hides the grenade, shows a doubled red cross where the explosion would land, and removes
		/// only this component.
		/// </summary>
		public void SetupAsPreview() {
			Sprite.sprite = null;
			SpriteRenderer redCross = Instantiate(GameController.Instance.BattleEffects.RedCrossPrefab, Sprite.transform.parent, false);
			redCross.transform.localScale = new Vector3(2.0f, 2.0f, 1.0f);
			transform.localPosition += GetExplosionOffset();
			Destroy(this);
		}

		private Vector3 GetExplosionOffset() {
			return new Vector3(MoveDirX * 148.0f, 0.0f, -85.0f);
		}

		IEnumerator Animate() {
			while (!IsClipEnded()) {
				yield return WaitFor.FixedUpdate;
			}

			GameController.Instance.AoeTemplates.Spawn(Aoe.Template.GrenaderGrenadeExplosion, transform.position + GetExplosionOffset());
			SoundManager.Instance.TryPlayOn<SoundsBattle>((m) => {
				m.PlayGrenadeBlast();
			});
			Destroy(gameObject);
		}
	}
}
