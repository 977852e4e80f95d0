/*
 * A wall switch that toggles its FanController's LightEnabled flag and registers itself with that
 * controller in Awake. SetSwitchState sets the button rotation from the state.
 */
using UnityEngine;

public partial class LightSwitch : MonoBehaviour, ISelectableMessage
{
    public Vector3 rotationOn, rotationOff;
    public FanController fanController;
    public AudioSource audioSource;
    public Transform button;

    void Awake()
    {
        fanController.lightSwitch = this;
    }

    public void SetSwitchState(bool isOn)
    {
        button.localRotation = Quaternion.Euler(isOn ? rotationOn : rotationOff);
    }

    public void PlaySwitchSound()
    {
        audioSource.Play();
    }

    public void Action1()
    {
        fanController.LightEnabled = !fanController.LightEnabled;
    }
    public void OnGestureMessage(FingerGestureMessage message)
    {
        if (!message.Validate(GestureActionType.PowerOn))
            return;

        // A gesture acts only if it changes the state; asking for the current state fails the
        // message.
        if (fanController.LightEnabled != message.forward)
            fanController.LightEnabled = message.forward;
        else
            message.Fail();
    }
}
