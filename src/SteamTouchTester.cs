/*
 * Shows a debug overlay of SteamVR controller input and tracked-device string properties, toggled
 * with Shift+P. Update only flips the show flag. OnGUI draws nothing until the flag is set and
 * OpenVR.System exists. When drawn, it rebuilds the whole text each call and draws it as one
 * label. The text lists stick and axis values, d-pad, touch and press states for both hands, then
 * one tab-separated line of properties read from the left controller and the headset.
 */
using System.Text;
using UnityEngine;
using Valve.VR;

public class SteamTouchTester : MonoBehaviour
{
	/// <summary>
	/// Starts false, so the overlay stays hidden until the first Shift+P.
	/// </summary>
	bool show;
	
	private void Update()
	{
		// P must go down while either Shift is already held, and the flag flips once per press,
		// not once per frame held.
		if (Input.GetKeyDown(KeyCode.P))
		{
			if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
			{
				show = !show;
			}
		}
	}

	private void OnGUI()
	{
		// OnGUI can run several times per frame, so this string is rebuilt and every query is
		// repeated on each call.
		if (!show || OpenVR.System == null) return;
		StringBuilder sb = new StringBuilder();
		// "f2" prints two decimals, so 0.5 shows as "0.50" and the columns keep a steady width.
		sb.Append($"LAnalog: {SteamVRInput.GetAnalog(HandType.Left).x.ToString("f2")} | {SteamVRInput.GetAnalog(HandType.Left).y.ToString("f2")}");
		sb.AppendLine($"     RAnalog: {SteamVRInput.GetAnalog(HandType.Right).x.ToString("f2")} | {SteamVRInput.GetAnalog(HandType.Right).y.ToString("f2")}");
		sb.AppendLine($"Triggers: {SteamVRInput.GetAxis(SteamVRInput.TouchAxis.LTrigger).ToString("f2")} | {SteamVRInput.GetAxis(SteamVRInput.TouchAxis.RTrigger).ToString("f2")}");
		sb.AppendLine($"Grips: {SteamVRInput.GetAxis(SteamVRInput.TouchAxis.LGrip).ToString("f2")} | {SteamVRInput.GetAxis(SteamVRInput.TouchAxis.RGrip).ToString("f2")}");
		
		sb.AppendLine();
		sb.AppendLine("[DPad]");
		// A held button shows "[||]"; a released one shows four spaces of the same width, so the
		// labels do not shift. The leading spaces and tabs place left and right entries side by
		// side in a rough d-pad cross.
		sb.Append($"           LUp: {(SteamVRInput.Get(SteamVRInput.TouchButton.LDpadUp) ? "[||]" : "    ")}  \t\t");
		sb.AppendLine($"        RUp: {(SteamVRInput.Get(SteamVRInput.TouchButton.RDpadUp) ? "[||]" : "    ")}  \t\t");
		sb.Append($"LLeft: {(SteamVRInput.Get(SteamVRInput.TouchButton.LDpadLeft) ? "[||]" : "    ")}\t");
		sb.Append($"    LRight: {(SteamVRInput.Get(SteamVRInput.TouchButton.LDpadRight) ? "[||]" : "    ")}\t");
		sb.Append($"RLeft: {(SteamVRInput.Get(SteamVRInput.TouchButton.RDpadLeft) ? "[||]" : "    ")}\t");
		sb.AppendLine($"    RRight: {(SteamVRInput.Get(SteamVRInput.TouchButton.RDpadRight) ? "[||]" : "    ")}  \t\t");
		sb.Append($"      LDown: {(SteamVRInput.Get(SteamVRInput.TouchButton.LDpadDown) ? "[||]" : "    ")}  \t\t");
		sb.AppendLine($"     RDown: {(SteamVRInput.Get(SteamVRInput.TouchButton.RDpadDown) ? "[||]" : "    ")}");
		
		sb.AppendLine();
		// This section asks GetTouch about the triggers, sticks and face buttons. The Pressing
		// section below asks Get about the same buttons, so touched-but-not-pressed shows up as a
		// mismatch between rows.
		sb.AppendLine("[Touching]");
		sb.Append($"LTrigger: {(SteamVRInput.GetTouch(SteamVRInput.TouchButton.LTrigger) ? "[||]" : "    ")}  \t\t");
		sb.AppendLine($"RTrigger: {(SteamVRInput.GetTouch(SteamVRInput.TouchButton.RTrigger) ? "[||]" : "    ")}");
		sb.Append($"LAnalog: {(SteamVRInput.GetTouch(SteamVRInput.TouchButton.LThumbstick) ? "[||]" : "    ")}  \t\t");
		sb.AppendLine($"RAnalog: {(SteamVRInput.GetTouch(SteamVRInput.TouchButton.RThumbstick) ? "[||]" : "    ")}");
		sb.Append($"Y: {(SteamVRInput.GetTouch(SteamVRInput.TouchButton.Y) ? "[||]" : "    ")}  \t\t\t");
		sb.AppendLine($"B: {(SteamVRInput.GetTouch(SteamVRInput.TouchButton.B) ? "[||]" : "    ")}");
		sb.Append($"X: {(SteamVRInput.GetTouch(SteamVRInput.TouchButton.X) ? "[||]" : "    ")}  \t\t\t");
                sb.AppendLine($"A: {(SteamVRInput.GetTouch(SteamVRInput.TouchButton.A) ? "[||]" : "    ")}");
		
		sb.AppendLine();
		// The press rows also include the grips, which have no row in the touch section.
		sb.AppendLine("[Pressing]");
		sb.Append($"LTrigger: {(SteamVRInput.Get(SteamVRInput.TouchButton.LTrigger) ? "[||]" : "    ")}  \t\t");
		sb.AppendLine($"RTrigger: {(SteamVRInput.Get(SteamVRInput.TouchButton.RTrigger) ? "[||]" : "    ")}");
		sb.Append($"LGrip: {(SteamVRInput.Get(SteamVRInput.TouchButton.LGrip) ? "[||]" : "    ")}  \t\t");
		sb.AppendLine($"RGrip: {(SteamVRInput.Get(SteamVRInput.TouchButton.RGrip) ? "[||]" : "    ")}");
		sb.Append($"LAnalog: {(SteamVRInput.Get(SteamVRInput.TouchButton.LThumbstick) ? "[||]" : "    ")}  \t\t");
		sb.AppendLine($"RAnalog: {(SteamVRInput.Get(SteamVRInput.TouchButton.RThumbstick) ? "[||]" : "    ")}");
		sb.Append($"Y: {(SteamVRInput.Get(SteamVRInput.TouchButton.Y) ? "[||]" : "    ")}  \t\t\t");
		sb.AppendLine($"B: {(SteamVRInput.Get(SteamVRInput.TouchButton.B) ? "[||]" : "    ")}");
		sb.Append($"X: {(SteamVRInput.Get(SteamVRInput.TouchButton.X) ? "[||]" : "    ")}  \t\t\t");
		sb.AppendLine($"A: {(SteamVRInput.Get(SteamVRInput.TouchButton.A) ? "[||]" : "    ")}");
		
		sb.AppendLine();
		// This index feeds only the six properties read just after the first one, which describe
		// the left-hand controller. The rest use the headset index.
		uint controller = OpenVR.System.GetTrackedDeviceIndexForControllerRole(ETrackedControllerRole.LeftHand);
		// Each property string is passed through Replace, which turns any
		// "TrackedProp_UnknownProperty" text into "__" to keep the line short.
		sb.Append("TrackingSystemName 1: " + SteamVR.instance.GetStringProperty(ETrackedDeviceProperty.Prop_TrackingSystemName_String, OpenVR.k_unTrackedDeviceIndex_Hmd).Replace("TrackedProp_UnknownProperty", "__"));
		sb.Append("\t|\tTrackingSystemName 2: " + SteamVR.instance.GetStringProperty(ETrackedDeviceProperty.Prop_TrackingSystemName_String, controller).Replace("TrackedProp_UnknownProperty", "__"));
		sb.Append("\t|\tRenderModelName: " + SteamVR.instance.GetStringProperty(ETrackedDeviceProperty.Prop_RenderModelName_String, controller).Replace("TrackedProp_UnknownProperty", "__"));
		sb.Append("\t|\tRegisteredDeviceType: " + SteamVR.instance.GetStringProperty(ETrackedDeviceProperty.Prop_RegisteredDeviceType_String, controller).Replace("TrackedProp_UnknownProperty", "__"));
		sb.Append("\t|\tAttachedDeviceId: " + SteamVR.instance.GetStringProperty(ETrackedDeviceProperty.Prop_AttachedDeviceId_String, controller).Replace("TrackedProp_UnknownProperty", "__"));
		sb.Append("\t|\tModeLabel: " + SteamVR.instance.GetStringProperty(ETrackedDeviceProperty.Prop_ModeLabel_String, controller).Replace("TrackedProp_UnknownProperty", "__"));
		sb.Append("\t|\tControllerType: " + SteamVR.instance.GetStringProperty(ETrackedDeviceProperty.Prop_ControllerType_String, controller).Replace("TrackedProp_UnknownProperty", "__"));
		// From here on, every property is read from the headset index rather than from the
		// controller.
		sb.Append("\t|\tManufacturerName: " + SteamVR.instance.GetStringProperty(ETrackedDeviceProperty.Prop_ManufacturerName_String, OpenVR.k_unTrackedDeviceIndex_Hmd).Replace("TrackedProp_UnknownProperty", "__"));
		sb.Append("\t|\tDriverVersion: " + SteamVR.instance.GetStringProperty(ETrackedDeviceProperty.Prop_DriverVersion_String, OpenVR.k_unTrackedDeviceIndex_Hmd).Replace("TrackedProp_UnknownProperty", "__"));
		sb.Append("\t|\tResourceRoot: " + SteamVR.instance.GetStringProperty(ETrackedDeviceProperty.Prop_ResourceRoot_String, OpenVR.k_unTrackedDeviceIndex_Hmd).Replace("TrackedProp_UnknownProperty", "__"));
		sb.Append("\t|\tInputProfilePath: " + SteamVR.instance.GetStringProperty(ETrackedDeviceProperty.Prop_InputProfilePath_String, OpenVR.k_unTrackedDeviceIndex_Hmd).Replace("TrackedProp_UnknownProperty", "__"));
		sb.Append("\t|\tDriverProvidedChaperonePath: " + SteamVR.instance.GetStringProperty(ETrackedDeviceProperty.Prop_DriverProvidedChaperonePath_String, OpenVR.k_unTrackedDeviceIndex_Hmd).Replace("TrackedProp_UnknownProperty", "__"));
		sb.Append("\t|\tNamedIconPathControllerLeftDeviceOff: " + SteamVR.instance.GetStringProperty(ETrackedDeviceProperty.Prop_NamedIconPathControllerLeftDeviceOff_String, OpenVR.k_unTrackedDeviceIndex_Hmd).Replace("TrackedProp_UnknownProperty", "__"));
		sb.Append("\t|\tNamedIconPathControllerRightDeviceOff: " + SteamVR.instance.GetStringProperty(ETrackedDeviceProperty.Prop_NamedIconPathControllerRightDeviceOff_String, OpenVR.k_unTrackedDeviceIndex_Hmd).Replace("TrackedProp_UnknownProperty", "__"));
		sb.Append("\t|\tNamedIconPathTrackingReferenceDeviceOff: " + SteamVR.instance.GetStringProperty(ETrackedDeviceProperty.Prop_NamedIconPathTrackingReferenceDeviceOff_String, OpenVR.k_unTrackedDeviceIndex_Hmd).Replace("TrackedProp_UnknownProperty", "__"));
		sb.Append("\t|\tIconPathName: " + SteamVR.instance.GetStringProperty(ETrackedDeviceProperty.Prop_IconPathName_String, OpenVR.k_unTrackedDeviceIndex_Hmd).Replace("TrackedProp_UnknownProperty", "__"));
		sb.Append("\t|\tUserConfigPath: " + SteamVR.instance.GetStringProperty(ETrackedDeviceProperty.Prop_UserConfigPath_String, OpenVR.k_unTrackedDeviceIndex_Hmd).Replace("TrackedProp_UnknownProperty", "__"));
		sb.Append("\t|\tInstallPath: " + SteamVR.instance.GetStringProperty(ETrackedDeviceProperty.Prop_InstallPath_String, OpenVR.k_unTrackedDeviceIndex_Hmd).Replace("TrackedProp_UnknownProperty", "__"));
		
		// The rectangle starts at (10, 10) and its width and height are the screen size minus 10,
		// so it reaches the right and bottom edges. The long property line depends on the label's
		// wrapping to stay visible.
		GUI.Label(new Rect(10, 10, Screen.width - 10, Screen.height - 10), sb.ToString());
	}
}
