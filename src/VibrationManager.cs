using UnityEngine;

// Haptic pulses on the VR controllers. Each call vibrates the hand for a short time; strength is 0-1
// (larger values are capped) and freq 0-100. Without VR nothing happens.
public class VibrationManager : MonoBehaviour
{
    const float Duration = 0.1f;
    const ushort MaxPulseMicroseconds = 3999;

    static VibrationManager instance;
    static readonly float[] endTime = new float[2];
    static readonly float[] amplitude = new float[2];

    public static void Vibrate(HandType hand, float strength, int freq)
    {
        if (!PlayerVRSetup.VREnabled || (hand != HandType.Left && hand != HandType.Right))
            return;

        int i = (int)hand;
        amplitude[i] = Mathf.Clamp01(strength);
        endTime[i] = Time.unscaledTime + Duration;
        if (PlayerVRSetup.VRMode == PlayerVRSetup.VRSDK.Oculus)
            OVRInput.SetControllerVibration(Mathf.Clamp01(freq / 100f), amplitude[i], OvrController(hand));

        // The pulses are kept up and stopped by a hidden object's Update.
        if (instance == null)
        {
            GameObject go = new GameObject("VibrationManager");
            go.hideFlags = HideFlags.HideAndDontSave;
            DontDestroyOnLoad(go);
            instance = go.AddComponent<VibrationManager>();
        }
    }

    // Vibrates the hand that points, or last pointed.
    public static void VibrateActiveHand(float strength, int freq)
    {
        HandPointer hand = HandPointer.PointingHand != null ? HandPointer.PointingHand : HandPointer.LastPointingHand;
        Vibrate(hand != null ? hand.handType : HandType.Right, strength, freq);
    }

    void Update()
    {
        for (int i = 0; i < 2; i++)
        {
            if (endTime[i] <= 0f)
                continue;
            HandType hand = (HandType)i;
            if (Time.unscaledTime >= endTime[i])
            {
                endTime[i] = 0f;
                if (PlayerVRSetup.VRMode == PlayerVRSetup.VRSDK.Oculus)
                    OVRInput.SetControllerVibration(0f, 0f, OvrController(hand));
            }
            else if (PlayerVRSetup.VRMode == PlayerVRSetup.VRSDK.OpenVR)
            {
                // SteamVR pulses last one frame; their length sets the strength.
                SteamVRInput.GetController(hand).TriggerHapticPulse((ushort)(amplitude[i] * MaxPulseMicroseconds));
            }
        }
    }

    static OVRInput.Controller OvrController(HandType hand)
    {
        return hand == HandType.Left ? OVRInput.Controller.LTouch : OVRInput.Controller.RTouch;
    }
}
