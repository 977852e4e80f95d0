/*
 * Builds Unity AnimationClips from begin and end poses for seven system actions (On, Off, Reset,
 * Remove, Open, Close, Insert). Each action holds a target transform, begin and end position and
 * Euler rotation, and a curve that is either set per animation or found by name. Init samples the
 * curve at 90 frames per second into localPosition and localRotation curves, keeping the same
 * index order as the action names. GetAnimationClips rebuilds every clip on each call.
 */
using UnityEngine;

[System.Serializable]
public partial class SystemProceduralAnimation
{
    public Vector3 beginPosition, endPosition, beginRotation, endRotation;
    public bool enabled = false;
    public Transform transform;
    public AnimationCurve customCurve;
    public string curveName;
    public bool useCustomCurve;

    /// <summary>
    /// A custom curve is used when flagged, otherwise one looked up by name.
    /// </summary>
    public AnimationCurve Curve
    {
        get
        {
            if (useCustomCurve)
                return customCurve;
            else
                return GameSystemCurveDatabase.FindCurve(curveName);
        }
    }
}

public class SystemProceduralAnimator : MonoBehaviour
{
    private readonly string[] curveElements = {"x", "y", "z", "w"};
    private readonly string[] animationNames =
        {"On", "Off", "Reset", "Remove", "Open", "Close", "Insert" };

    public SystemProceduralAnimation on = new SystemProceduralAnimation();
    public SystemProceduralAnimation off = new SystemProceduralAnimation();
    public SystemProceduralAnimation reset = new SystemProceduralAnimation();
    public SystemProceduralAnimation remove = new SystemProceduralAnimation();
    public SystemProceduralAnimation open = new SystemProceduralAnimation();
    public SystemProceduralAnimation close = new SystemProceduralAnimation();
    public SystemProceduralAnimation insert = new SystemProceduralAnimation();

    private const float FRAMERATE = 90f;

    private SystemProceduralAnimation[] proceduralAnimations;
    private AnimationClip[] animationClips;

    private bool inited;

    public void Init()
    {
        if (inited) return;

        inited = true;

        // The order must match animationNames, because clips are named by index.
        proceduralAnimations = new SystemProceduralAnimation[7]
        {
            on, off, reset, remove, open, close, insert
        };

        animationClips = new AnimationClip[7];

        for (int i = 0; i < proceduralAnimations.Length; i++)
        {
            SystemProceduralAnimation proceduralAnimation = proceduralAnimations[i];
            // Disabled, target-less, curve-less and empty-curve actions, and actions whose poses
            // don't change, keep a null clip at their index.
            if (proceduralAnimation.enabled == false || proceduralAnimation.transform == null ||
                proceduralAnimation.Curve == null || proceduralAnimation.Curve.length == 0) continue;

            if (proceduralAnimation.beginPosition == proceduralAnimation.endPosition 
                && proceduralAnimation.beginRotation == proceduralAnimation.endRotation) continue;

            animationClips[i] = GenerateAnimation(proceduralAnimation);
            animationClips[i].name = animationNames[i];
        }
    }

    public AnimationClip GenerateAnimation(SystemProceduralAnimation proceduralAnimation)
    {
        string transformPath = Utils.GetRelativePath(transform, proceduralAnimation.transform);
        AnimationClip animationClip = new AnimationClip();
        animationClip.frameRate = FRAMERATE;
        AnimationCurve curve = proceduralAnimation.Curve;
        // The clip lasts until the curve's last key. The curve's value at each time is the
        // interpolation factor.
        float clipLength = curve[curve.length - 1].time;

        if (proceduralAnimation.beginPosition != proceduralAnimation.endPosition)
        {
            AnimationCurve[] positionCurves = new AnimationCurve[3] { new AnimationCurve(), new AnimationCurve(), new AnimationCurve() };

            for (int i = 0; i < 3; i++)
            {
                // Samples every 1/90 s and clamps the last sample exactly to clipLength. For a
                // length of 0.5 this gives about 46 keys, and a length of 0 gives one key.
                for (float time = 0; ; time += 1 / FRAMERATE)
                {
                    if (time > clipLength) time = clipLength;

                    // Unclamped interpolation lets curve values below 0 or above 1 overshoot the
                    // end poses.
                    float val = Mathf.LerpUnclamped(proceduralAnimation.beginPosition[i],
                        proceduralAnimation.endPosition[i], curve.Evaluate(time));
                    positionCurves[i].AddKey(time, val);

                    if (time == clipLength) break;
                }
                animationClip.SetCurve(transformPath, typeof(Transform),
                    "localPosition." + curveElements[i], positionCurves[i]);
            }
        }

        if (proceduralAnimation.beginRotation != proceduralAnimation.endRotation)
        {
            Quaternion beginCurveRotation = Quaternion.Euler(proceduralAnimation.beginRotation);
            Quaternion endCurveRotation = Quaternion.Euler(proceduralAnimation.endRotation);
            AnimationCurve[] rotationCurves = new AnimationCurve[]
                { new AnimationCurve(), new AnimationCurve(), new AnimationCurve(), new AnimationCurve() };

            for (int i = 0; i < 4; i++)
            {
                for (float time = 0; ; time += 1 / FRAMERATE)
                {
                    if (time > clipLength) time = clipLength;

                    // Each quaternion component (x, y, z, w) is interpolated on its own between
                    // the two poses.
                    float val = Mathf.LerpUnclamped(beginCurveRotation[i], endCurveRotation[i], curve.Evaluate(time));
                    rotationCurves[i].AddKey(time, val);

                    if (time == clipLength) break;
                }
                animationClip.SetCurve(transformPath, typeof(Transform), "localRotation."
                    + curveElements[i], rotationCurves[i]);
            }
        }

        animationClip.EnsureQuaternionContinuity();

        return animationClip;
    }

    public AnimationClip[] GetAnimationClips()
    {
        // Regenerate the clips

        inited = false;
        Init();

        return animationClips;
    }
}
