/*
 * Plays the closing scene as a coroutine. It shows the HUD stripes behind the other canvases,
 * waits two seconds, and sends the left team's driver into its final state. It then yields every
 * fixed step until the driver reports that its actions are done.
 */
using System.Collections;
using UnityEngine;

public class FinalCutScene : MonoBehaviour
{
	private bool driverActionsCompleted;


	public IEnumerator CoStartScene()
	{
        // Draw above battle background
        GameController.Instance.CanvasHudBattle.Stripes.Show(true);
        Canvas canvas = GameController.Instance.CanvasHudBattle.Stripes.GetComponent<Canvas>();
        if (canvas != null)
        {
            canvas.sortingOrder = -1;
        }

		yield return new WaitForSeconds(2f);

		DriverMoveFromBus driverMoveFromBus = ((HumanSpawner)GameController.Instance.LeftTeam.Spawner).CarController.DriverMoveFromBus;
		driverMoveFromBus.gameObject.SetActive(true);
		driverMoveFromBus.InitDistToMove(false);
		driverMoveFromBus.ChangeState(DriverState.FinalCutScene);
		// Subscribing before SummonDriver means that a completion raised during the summon still
		// sets the flag.
		driverMoveFromBus.DriverActionsCompleted += this.OnDriverActionsCompleted;
		driverMoveFromBus.SummonDriver();

		while (!this.driverActionsCompleted)
		{
			yield return WaitFor.FixedUpdate;
		}

		yield break;
	}


	private void OnDriverActionsCompleted()
	{
		this.driverActionsCompleted = true;
	}
}
