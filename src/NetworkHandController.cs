/*
 * Mirrors a player's VR hand across the network. The owning client reads its local hand controller
 * and grabber, and sends VR mode, hand visibility, light gun visibility and collision state
 * through commands that set SyncVars. Hooks then switch the hand and gun visuals on the other
 * clients. The server moves a rigidbody of colliders onto the hand each physics step, and turns
 * those colliders on or off to follow isColliding. When VR is off, the collider rigidbody is
 * destroyed and the sync components are disabled.
 */
using Mirror;
using UnityEngine;

[SelectionBase]
public class NetworkHandController : NetworkBehaviour
{
	[SerializeField]
	private HandType handType;

	[SerializeField]
	private Transform hand;

	[SerializeField]
	private Rigidbody collidersRigidbody;
	private Collider[] colliders;

	[SerializeField]
	private FlexNetworkAnimator networkAnimator;

	[SerializeField]
	private FlexNetworkTransform flex;

	[SerializeField]
	private FlexNetworkTransform lightGunFlex;

	[SyncVar]
	private bool isColliding;

	[SyncVar(hook = nameof(OnVREnabledChanged))]
	private bool VREnabled = true;

	[SyncVar(hook = nameof(OnShowHandChanged))]
	private bool showHand;

	[SyncVar(hook = nameof(OnShowLightGunChanged))]
	private bool showLightGun;

	private NetworkPlayer networkPlayer;
	private HandController handController;
	private HandGrabber handGrabber;

	private void Awake() {
		networkPlayer = GetComponent<NetworkPlayer>();
		// Inactive children are included, so colliders that start disabled can still be switched
		// later.
		colliders = collidersRigidbody.GetComponentsInChildren<Collider>(true);
	}

	public override void OnStartAuthority() {
		CmdSetVREnabled(PlayerVRSetup.VREnabled);
	}

	private void Update() {
		// Non-owner copies of a player without VR do no work at all.
		if (!hasAuthority && !VREnabled) {
			return;
		}

		// Scale is copied only when its y component differs.
		if (hand.parent.localScale.y != networkPlayer.Scale.y) {
			hand.parent.localScale = networkPlayer.Scale;
		}

		if (hasAuthority && PlayerVRSetup.VREnabled) {
			if (!handController) {
				// Resolved on the first owned VR frame by indexing the static lists with the hand
				// type.
				handController = HandController.HandControllers[(int)handType];
				handGrabber = HandGrabber.HandGrabbers[(int)handType];
				networkAnimator.animator = handController.Animator;
				flex.TargetTransform = networkAnimator.animator.transform;

				// Null when the controller has no light gun child; the checks below then leave the
				// gun flag alone.
				lightGunFlex.TargetTransform = handController.GetComponentInChildren<LightgunController>(true)?.GunMesh;
			}

			var _showLightGun = lightGunFlex.TargetTransform && lightGunFlex.TargetTransform.gameObject.activeSelf;
			if (lightGunFlex.TargetTransform && _showLightGun != showLightGun) {
				CmdSetShowLightGun(_showLightGun);
			}

			// The hand is shown only when no gun is visible, nothing asks to hide it, and nothing
			// is grabbed.
			var _showHand = !_showLightGun && !ActiveInputManager.ShouldHideHand && !handGrabber.GrabbedObject;
			if (showHand != _showHand) {
				CmdSetShowHand(_showHand);
			}

			// Only an owner that is not also the server sends this command.
			if (!isServer && isColliding != handController.IsColliding) {
				CmdSetIsColliding(handController.IsColliding);
			}
		}

		// collisionEnabled remembers the last applied state, so colliders change only when
		// isColliding flips.
		if (isServer && collisionEnabled != isColliding) {
			collisionEnabled = isColliding;

			if (collisionEnabled) {
				// Stops a pending disable, so it can't switch the colliders off after they were
				// just turned back on.
				StopCoroutine(nameof(DisableColliders));

				foreach (var collider in colliders) {
					collider.enabled = true;
					collider.isTrigger = false;
				}
			} else {
				StartCoroutine(nameof(DisableColliders));
			}
		}
	}

	private void FixedUpdate() {
		if (isServer && VREnabled && collidersRigidbody) {
			collidersRigidbody.MovePosition(hand.position);
			collidersRigidbody.MoveRotation(hand.rotation);
		}
	}

	[Command]
	private void CmdSetIsColliding(bool isColliding) {
		this.isColliding = isColliding;
	}

	private bool collisionEnabled;
	private System.Collections.IEnumerator DisableColliders() {
		// Toggle triggers twice, waiting one fixed update each time, then disable
		for (var i = 0; i < 2; i++) {
			foreach(var collider in colliders) {
				collider.isTrigger = !collider.isTrigger;
			}

			yield return new WaitForFixedUpdate();
		}

		foreach (var collider in colliders) {
			collider.enabled = false;
			collider.isTrigger = false;
		}
	}

	[Command]
	private void CmdSetVREnabled(bool VREnabled) {
		this.VREnabled = VREnabled;
	}

	private void OnVREnabledChanged(bool _, bool VREnabled) {
		if (!VREnabled) {
			// Once the rigidbody is destroyed, the collidersRigidbody check in FixedUpdate fails
			// and the colliders stop following the hand.
			Destroy(collidersRigidbody);
			networkAnimator.enabled = false;
			flex.enabled = false;
			lightGunFlex.enabled = false;
		}
	}

	[Command]
	private void CmdSetShowHand(bool showHand) {
		this.showHand = showHand;
	}

	private void OnShowHandChanged(bool _, bool showHand) {
		networkAnimator.enabled = showHand;

		// Cannot use hand.SetActive for some reason
		if (!hasAuthority) {
			foreach (Transform child in hand) {
				child.gameObject.SetActive(showHand);
			}
		}
	}

	[Command]
	private void CmdSetShowLightGun(bool show) {
		this.showLightGun = show;
	}

	private void OnShowLightGunChanged(bool _, bool showLightGun) {
		// The owner leaves its local gun as it is; other clients follow the synced flag.
		if (!hasAuthority && lightGunFlex.TargetTransform) {
			lightGunFlex.TargetTransform.gameObject.SetActive(showLightGun);
		}
	}
}
