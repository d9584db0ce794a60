/*
 * Debug keypad controls for a bus, active once Init has been given a presenter. Each frame only
 * the first matching key in the chain acts: keys 1, 0 and 8 start rolling, stop rolling and jump,
 * 4 and 6 held lower or raise wheel speed, 5 resets it to zero, and 9 restarts the door animation.
 */
using UnityEngine;

public class BusDebugController : MonoBehaviour
{
    /// <summary>
    /// Change in wheel animation speed per second while 4 or 6 is held.
    /// </summary>
    const float WheelsAcceleration = 2f;

    BusPresenter busPresenter;
    float wheelsSpeed;

    public void Init(BusPresenter busPresenter)
    {
        this.busPresenter = busPresenter;
    }

    void Update()
    {
        if (busPresenter == null)
        {
            return;
        }

        if (Input.GetKeyDown(KeyCode.Keypad1))
        {
            busPresenter.Skin.LayerEffects.StartRolling(-1);
        }
        else if (Input.GetKeyDown(KeyCode.Keypad0))
        {
            busPresenter.Skin.LayerEffects.StopRolling();
        }
        else if (Input.GetKeyDown(KeyCode.Keypad8))
        {
            busPresenter.Skin.LayerEffects.Jump();
        }
        else if (Input.GetKey(KeyCode.Keypad4))
        {
            // Frame-rate independent: holding 4 for half a second lowers the speed by 1.
            wheelsSpeed -= WheelsAcceleration * Time.deltaTime;
            busPresenter.Wheels.SetAnimationSpeed(wheelsSpeed);
        }
        else if (Input.GetKey(KeyCode.Keypad6))
        {
            wheelsSpeed += WheelsAcceleration * Time.deltaTime;
            busPresenter.Wheels.SetAnimationSpeed(wheelsSpeed);
        }
        else if (Input.GetKeyDown(KeyCode.Keypad5))
        {
            wheelsSpeed = 0f;
            busPresenter.Wheels.SetAnimationSpeed(wheelsSpeed);
        }
        else if (Input.GetKeyDown(KeyCode.Keypad9))
        {
            busPresenter.Skin.DoorAnimation.Restart();
        }
    }
}
