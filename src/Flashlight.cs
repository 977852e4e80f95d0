/*
 * A networked flashlight whose on state is a synced flag. A select action or a power gesture asks
 * the server to set the flag. The hook then switches the light through LightEmitter and, once
 * loading is done, animates the button and plays the click.
 */
using Mirror;
using System.Collections;
using UnityEngine;

public partial class Flashlight : LightEmitter, ISelectableMessage
{
    public Vector3 positionOn, positionOff;
    public GameObject button;
    public AudioSource audioSource;

    [SyncVar(hook = "SetIsOn")]
    bool isOn;

    void Start()
    {
        // LightEmitter.Awake turns the light off, so the synced state is applied again here.
        SetLightEnabled(isOn);
    }

    public void Switch()
    {
        CmdSwitch(!isOn);
    }

    /// <summary>
    /// ignoreAuthority lets any client switch the flashlight.
    /// </summary>
    [Command(ignoreAuthority = true)]
    public void CmdSwitch(bool on)
    {
        isOn = on;
    }

    void SetIsOn(bool wasOn, bool isOn)
    {
        this.isOn = isOn;

        SetLightEnabled(isOn);

        // Before loading finishes, only the light changes, with no animation or sound.
        if (NetworkPlayer.IsLoaded) {
            StopAllCoroutines();

            StartCoroutine(AnimateButton());

            audioSource.Play();
        }
    }

    IEnumerator AnimateButton()
    {
        // Switching on moves the button from positionOff to positionOn. At 10 times frame time it
        // takes about 0.1 s, and the last line snaps to the end.
        var startPosition = isOn ? positionOff : positionOn;
        var endPosition = !isOn ? positionOff : positionOn;

        var t = 0f;

        do {
            button.transform.localPosition = Vector3.Lerp(startPosition, endPosition, t);
            t += Time.deltaTime * 10;
            yield return null;
        }
        while (t < 1f);

        button.transform.localPosition = endPosition;
    }

    public void Action1()
    {
        Switch();
    }

    public void OnGestureMessage(FingerGestureMessage message)
    {
        if (!message.Validate(GestureActionType.PowerOn))
            return;

        // A gesture acts only if it changes the state; asking for the current state fails the
        // message.
        if (isOn != message.forward)
            CmdSwitch(message.forward);
        else
            message.Fail();
    }
}
