/*
 * Lets a zombie heal itself while resting. If it is below full health and a roll of 0–99 falls
 * under the template's special-action probability, the normal rest is replaced by a special clip
 * whose animation events handle the glow, the sound and the healing.
 */
using System;
using System.Collections;

public class AlienCopBehaviour : ZombieBehaviour {
    private Int32 clipSpecial;
    private Int32 eventsCounter;

    protected override void CustomZombieInit() {
        base.CustomZombieInit();
        this.clipSpecial = this.ClipSpecial;
    }

    // heal action
    protected override IEnumerator CoRest() {
        if (!this.Creature.HealthPoints.IsMax && UnityEngine.Random.Range(0, 100) < this.Creature.Template.SpecialActionProbability) {
            // Resetting the counter lets the clip's three animation events map in order to cases
            // 1, 2 and 3 of AnimationEvent.
            this.eventsCounter = 0;
            return this.CoPlayClipOnce(this.clipSpecial, this.AnimationEvent);
        } else return base.CoRest();
    }

    private void AnimationEvent() {
        this.eventsCounter++;
        switch (this.eventsCounter) {
            case 1: ToggleSpecialGlow(true); break;
            // The second event plays the heal sound and restores HP by the amount set in
            // BattleParams.
            case 2:
                SoundManager.Instance.TryPlayOn<SoundsBattle>(m => m.PlayAlienCopHeal(this.BattleUnit.AudioSource));
                this.Creature.HealthPoints.Restore(BattleParams.Instance.AlienCopRestoreHP);
                break;
            case 3: ToggleSpecialGlow(false); break;
        }
    }

    protected override void Die() {
        // Turns the glow off so it does not stay on if death comes before the third event.
        ToggleSpecialGlow(false);
        base.Die();
    }
}
