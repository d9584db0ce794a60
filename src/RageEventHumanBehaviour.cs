/*
 * A rage-event human that walks to the battle bus and disappears at its door. CoMain opens the
 * door once when the human is within 150 units of the bus's X. It keeps stepping CoMoveTo while
 * the human is more than 100 units to the right of the bus, then raises HumanAchievesBusDoor and
 * destroys itself.
 */
using System.Collections;

public class RageEventHumanBehaviour : CommonHumanBehaviour 
{
	/// <summary>
	/// The empty default handler lets the event be raised without a null check.
	/// </summary>
	public event System.Action<RageEventHumanBehaviour> HumanAchievesBusDoor = (beh) => {};
	private bool busDoorOpening;

	public override void InitHuman(Spawner.SpawnInfo info)
	{
		base.InitHuman(info);
		StartCoroutine(CoMain());
	}
		
	protected IEnumerator CoMain() 
	{
		while (!IsDead)
		{
			CheckTimelessWhileInMainCoroutine();
			// busDoorOpening limits Door.Restart to a single call per human.
			if (!busDoorOpening && XYZ.x < GameController.Instance.BattleBus.BusBehaviour.XYZ.x + 150) {
				busDoorOpening = true;
				GameController.Instance.BattleBus.Door.Restart();
			}
			if (XYZ.x > GameController.Instance.BattleBus.BusBehaviour.XYZ.x + 100)
			{
				IEnumerator moveTo = CoMoveTo(GameController.Instance.BattleBus.BusBehaviour);
				while (moveTo.MoveNext()) {
					yield return moveTo.Current;
				}
			}
			else
			{
				HumanAchievesBusDoor (this);
				Destroy();
				yield break;
			}
		}
	}
}
