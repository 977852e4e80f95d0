/*
 * An asset holding the animation curves for screen brightness, light, X and Y during turn-on and
 * turn-off.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class TVCurves : ScriptableObject {
	public AnimationCurve turnOnBrightness;
	public AnimationCurve turnOnLight;
	public AnimationCurve turnOnX, turnOnY;

	public AnimationCurve turnOffBrightness;
	public AnimationCurve turnOffLight;
	public AnimationCurve turnOffX, turnOffY;
}
