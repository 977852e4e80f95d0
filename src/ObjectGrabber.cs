/*
 * Lets the player pick up, carry, turn, throw and drop objects with rigidbodies, moving them
 * through physics rather than by parenting. Update reads the grab button (Canceled and Triggered
 * long-press results pick between grab, release, reset rotation and grab keeping rotation) and
 * moves the hand transform nearer or farther. Grab prepares the rigidbody, picks a camera-relative
 * rotation and a hand distance, then adds socket helper triggers one frame later. FixedUpdate then
 * drives angular velocity toward rotateTo and linear velocity toward the hand each physics step,
 * until Release undoes the setup. The carried object and its rigidbody are static fields read by
 * other code.
 */
using System.Collections.Generic;
using EmuVR.InputManager;
using Mirror;
using UnityEngine;

public partial class ObjectGrabber : MonoBehaviour {
  /// <summary>
  /// Per-step rotation change measured in FixedUpdate; Release applies 75% of it as spin, so a
  /// turning object keeps some momentum when dropped.
  /// </summary>
  private Vector3 angularVelocity;
  static ObjectGrabber _instance;
  /// <summary>
  /// Reused buffer filled with the carried object's colliders during SetupBounciness.
  /// </summary>
  static List<Collider> grabbedColliders = new List<Collider>();
  /// <summary>
  /// Original material of each collider of the carried object. It is cleared only at the next grab,
  /// so it holds one object's materials at a time.
  /// </summary>
  static Dictionary<Collider, PhysicMaterial> physicMaterialsBackup = new Dictionary<Collider, PhysicMaterial>();
  [SerializeField] Transform hand;
  List<GameObject> socketHelperList = new List<GameObject>();
  /// <summary>
  /// Null whenever nothing is carried; Update and FixedUpdate only move an object while this is
  /// set.
  /// </summary>
  public static GameObject carriedObject;
  public static Rigidbody carriedRigidbody;
  List<MeshRenderer> childRenderers = new List<MeshRenderer>();
  LongPressControl longPressControl;
  Transform playerCameraTransform;
  /// <summary>
  /// Carried object's rotation relative to the camera-facing frame, so the object keeps its pose
  /// toward the viewer as the player turns.
  /// </summary>
  Quaternion rotation;
  Quaternion rotateTo;
  Quaternion lastRotation;
  /// <summary>
  /// One-shot world rotation target, used and cleared by the next FixedUpdate.
  /// </summary>
  Quaternion? rotationOverride;
  bool faceCameraY;
  /// <summary>
  /// Smallest gap kept between the camera and the object's front face.
  /// </summary>
  float closestDistance;
  float stuckTimer;
  /// <summary>
  /// Unscaled time of the last grab; another grab within 0.2 s of it is ignored.
  /// </summary>
  float lastGrabTime;
  static PhysicMaterial noBounceMaterial;
  GrabBounds grabBounds;
  Transform debugCube1;
  Transform debugCube2;
  Bounds debugBounds;

  /// <summary>
  /// Found by scene search on first use and then cached; the static SetRotationOverrideOffset
  /// reaches instance state through it.
  /// </summary>
  public static ObjectGrabber Instance {
    get {
      if (_instance == null) {
        _instance = FindObjectOfType<ObjectGrabber>();
      }
      return _instance;
    }
  }

  /// <summary>
  /// Converts between the hand's local z and world distance using the camera's lossy scale. With
  /// scale z 2, a local z of 0.5 reads as 1.0, and setting 1.0 writes 0.5.
  /// </summary>
  float HandDistance {
    get {
      return hand.transform.localPosition.z * playerCameraTransform.lossyScale.z;
    }
    set {
      Vector3 newPos = hand.transform.localPosition;
      newPos.z = value / playerCameraTransform.lossyScale.z;
      hand.transform.localPosition = newPos;
    }
  }

  /// <summary>
  /// The minimum distance is larger in VR (0.16) than on desktop (0.1).
  /// </summary>
  void Start() {
    playerCameraTransform = PlayerVRSetup.PlayerCamera.transform;
    grabBounds = new GrabBounds();
    longPressControl = new LongPressControl(this);
    noBounceMaterial = Resources.Load<PhysicMaterial>("Physic Materials/No Bounce");
    if (PlayerVRSetup.VREnabled) {
      closestDistance = 0.16f;
    } else {
      closestDistance = 0.1f;
    }
  }

  void Update() {
    // Grab and throw input is read only while no game system is being controlled; distance changes
    // and bounds updates still run.
    if (GameSystem.ControlledSystem == null) {
      // Grab
      if (longPressControl.GetLongPress(Button.GrabObject, LongPressMode.Begin, 1f)) {
        if (carriedObject || SelectableManager.SelectedIsGrabbable) {
          // Started holding grab while carrying something or hovering over grabbable thing. Count it as a grab.
          longPressControl.GetLongPress(Button.GrabObject, LongPressMode.StartTimer, .3f); // Special start timer after the begin
        }
      }

      // A Canceled long press releases what is carried or grabs the hovered object in its default
      // pose; a Triggered one resets the rotation or grabs while keeping the current orientation.
      if (longPressControl.GetLongPress(Button.GrabObject, LongPressMode.Canceled, 1f)) {
        if (carriedObject) {
          Release();
        } else if (SelectableManager.SelectedIsGrabbable) {
          Grab();
        }
      }

      if (longPressControl.GetLongPress(Button.GrabObject, LongPressMode.Triggered, 1f)) {
        if (carriedObject) {
          ResetRotation();
        } else if (SelectableManager.SelectedIsGrabbable) {
          Grab(true);
        }
      }

      // Throw
      if (carriedObject && InputManager.GetButtonDown(Button.ThrowObject)) {
        // Adds 5 units/s along the camera's forward axis on top of the carry velocity; Release
        // does not clear velocity, so this becomes the throw.
        carriedRigidbody.velocity += playerCameraTransform.rotation * Vector3.forward * 5f;
        Release();
      }
    }

    if (carriedObject) {
      float approachInput = InputManager.GetAnalog(Analog.ApproximateObject).y;
      // Input counts only while the mouse is inside the screen. Each frame adds 0.75 per unit of
      // input, with no deltaTime scaling; LimitHandDistance clamps the result in FixedUpdate.
      if (approachInput != 0 && Input.mousePosition.x >= 0 && Input.mousePosition.x <= Screen.width && Input.mousePosition.y >= 0 &&
          Input.mousePosition.y <= Screen.height) {
        HandDistance += approachInput * .75f;
      }

      // Keeps grabBounds.front current, because LimitHandDistance uses it as the minimum distance.
      UpdateBounds();
    }
  }

  public void Grab(bool keepRotation = false,
                   bool forceDisableColliders = false,
                   GameObject target = null) {
    // Debounce: a second grab within 0.2 s of unscaled time does nothing.
    if (Time.unscaledTime < lastGrabTime + .2f) {
      return;
    }

    lastGrabTime = Time.unscaledTime;

    // An explicit target wins over the hovered selection and becomes the selection.
    carriedObject = target ?? SelectableManager.SelectedObject;
    if (carriedObject == null) {
      return;
    }

    if (target) {
      SelectableManager.SelectedObject = target;
    }

    carriedRigidbody = carriedObject.GetComponent<Rigidbody>();
    SetupCarriedRigidbody(carriedRigidbody, true);

    faceCameraY = carriedObject.GetComponent<Selectable>().faceCameraY;

    // Looks from the object's center of mass toward the camera; the stored rotation is relative to
    // this frame.
    Quaternion faceCameraRotation = Quaternion.LookRotation(playerCameraTransform.position -
                                                            carriedRigidbody.worldCenterOfMass);
    if (keepRotation) {
      // Removes the camera frame so that FixedUpdate, which applies it again, gives back the
      // current world rotation. Without faceCameraY only yaw and roll are removed, to match
      // FixedUpdate applying only yaw.
      if (faceCameraY) {
        rotation = Quaternion.Inverse(faceCameraRotation) * carriedRigidbody.rotation;
      } else {
        rotation = Quaternion.Euler(0, -faceCameraRotation.eulerAngles.y, -faceCameraRotation.eulerAngles.z) *
                   carriedRigidbody.rotation;
      }

      // The hand starts at the object's current distance, so it does not jump.
      HandDistance = (Vector3.Distance(carriedRigidbody.worldCenterOfMass, playerCameraTransform.position));
    } else {
      // Previews bounds in the default grab pose, then picks a distance at which the object spans
      // about 1/0.8 of the view.
      ResetRotation();
      UpdateBounds(true);
      float handSize = .8f; // Hand size
      // With a 60° vertical field of view, tan 30° ≈ 0.577, so 0.5/0.577/0.8 ≈ 1.08 units of
      // distance per unit of object size.
      float distToCover = .5f / Mathf.Tan(Camera.main.fieldOfView * .5f * Mathf.Deg2Rad) / handSize;
      Vector2 objectSizeWhileBeingHeld;
      objectSizeWhileBeingHeld.y = grabBounds.height * distToCover;
      // Width is divided by the aspect ratio so it is compared against the same vertical-angle
      // measure as height; the larger one decides.
      objectSizeWhileBeingHeld.x = grabBounds.width / Camera.main.aspect * distToCover;
      HandDistance = Mathf.Max(objectSizeWhileBeingHeld.y, objectSizeWhileBeingHeld.x) + grabBounds.front;
      // Never places the hand beyond the object's current distance, so grabbing only pulls toward
      // the camera.
      HandDistance = Mathf.Min(HandDistance, Vector3.Distance(carriedRigidbody.worldCenterOfMass, playerCameraTransform.position));
    }

    Socket.OnGrabbedMessage(carriedObject, HandType.UNDEFINED);

    Bounds carriedBounds = Utils.GetColliderBounds(carriedRigidbody);
    float carriedRadius = carriedBounds.extents.magnitude;
    Vector3 toHand = hand.position - carriedRigidbody.worldCenterOfMass;
    float handTowardCamera = (Quaternion.Inverse(faceCameraRotation) * toHand).z;

    // Nearby collisions are switched off when forced, or for a small object (bounding radius under
    // 0.2) grabbed without keeping rotation whose hand point is more than 0.1 nearer the camera
    // than its center. The radius for this is four times the bounds radius.
    if (forceDisableColliders || (((keepRotation == false && handTowardCamera > .1f) && carriedRadius < .2f))) {
      NetworkPlayer.DisableCloseCollision(carriedObject, carriedBounds.center, carriedRadius * 4);
    }

    StartCoroutine(CreateSocketHelper());

    // A client-only player sends grab data and keeps the rigidbody simulated locally while holding
    // it; Release makes it kinematic again. A host makes other players let go.
    if (NetworkPlayer.IsClientOnly) {
      NetworkPlayer.SetGrabData(0, hand.position, new Quaternion(0, 0, 0, -999f), true);
      NetworkPlayer.Grab(0, carriedObject);
      NetworkPlayer.SetFlexGrabbed(carriedObject, true);
      carriedRigidbody.isKinematic = false;
    } else {
      NetworkPlayer.ForceOthersToRelease(carriedObject);
    }
  }

  /// <summary>
  /// Does nothing for a null rigidbody.
  /// </summary>
  public static void SetupCarriedRigidbody(Rigidbody carriedRigidbody, bool grabbing) {
    if (!carriedRigidbody) {
      return;
    }

    if (grabbing) {
      carriedRigidbody.useGravity = false;
      // A large uniform inertia with identity orientation makes the object respond alike on every
      // axis while angular velocity is set directly.
      carriedRigidbody.inertiaTensor = Vector3.one * 100;
      carriedRigidbody.inertiaTensorRotation = Quaternion.identity;
      carriedRigidbody.collisionDetectionMode = CollisionDetectionMode.ContinuousSpeculative;
    } else {
      // Objects marked zeroGravity stay without gravity after release.
      if (!carriedRigidbody.GetComponent<Selectable>().zeroGravity) {
        carriedRigidbody.useGravity = true;
      }

      carriedRigidbody.constraints = RigidbodyConstraints.FreezeRotation;
      carriedRigidbody.ResetInertiaTensor();
      carriedRigidbody.constraints = RigidbodyConstraints.None;

      carriedRigidbody.collisionDetectionMode = CollisionDetectionMode.Discrete;
    }

    SetupBounciness(carriedRigidbody, grabbing);
  }

  /// <summary>
  /// Swaps every child collider to the no-bounce material while carried and restores saved
  /// materials on release. Restoring skips colliders that have been destroyed since.
  /// </summary>
  static void SetupBounciness(Rigidbody carriedRigidbody, bool grabbing) {
    if (grabbing) {
      physicMaterialsBackup.Clear();
      carriedRigidbody.GetComponentsInChildren(grabbedColliders);
      foreach (Collider col in grabbedColliders) {
        physicMaterialsBackup.Add(col, col.sharedMaterial);
        col.sharedMaterial = noBounceMaterial;
      }
    } else {
      foreach (KeyValuePair<Collider, PhysicMaterial> kvp in physicMaterialsBackup) {
        if (kvp.Key != null) {
          kvp.Key.sharedMaterial = kvp.Value;
        }
      }
    }
  }

  /// <summary>
  /// Adds one trigger sphere per male socket, centered on the carried bounds and big enough to
  /// enclose them. For extents (0.1, 0.1, 0.1), the radius is about 0.173 + 0.01 ≈ 0.183.
  /// </summary>
  System.Collections.IEnumerator CreateSocketHelper() {
    yield return null; // Delay because at creation of socket now there are no colliders

    // The object may have been released during the one-frame wait.
    if (carriedObject == null) {
      yield break;
    }

    Bounds carriedBounds = Utils.GetColliderBounds(carriedRigidbody);
    socketHelperList.Clear();

    foreach (Socket socket in carriedObject.GetComponentsInChildren<Socket>()) {
      if (socket.isFemale) {
        continue;
      }

      GameObject helperObject = new GameObject("socket_helper");
      // Parented to the socket so it moves with it, and placed on the socket's layer so socket
      // triggers see it.
      helperObject.transform.SetParent(socket.transform);
      helperObject.transform.position = carriedBounds.center;
      helperObject.transform.localScale = Vector3.one;
      helperObject.layer = socket.gameObject.layer;
      SphereCollider col = helperObject.gameObject.AddComponent<SphereCollider>();
      col.isTrigger = true;
      col.radius = carriedBounds.extents.magnitude + 0.01f;
      socketHelperList.Add(helperObject);
    }
  }

  public void Release() {
    // Helpers are removed before anything else, including the trashing path.
    foreach (GameObject helperObject in socketHelperList) {
      Destroy(helperObject);
    }

    socketHelperList.Clear();

    // An object being trashed is handed to TrashItemButton, skipping the physics restore, socket
    // release and network release.
    if (carriedObject == TrashItemButton.TrashingObject) {
      TrashItemButton.Trash();
      carriedObject = null;
      return;
    }

    SetupCarriedRigidbody(carriedRigidbody, false);
    carriedRigidbody.angularVelocity = angularVelocity * .75f;

    NearCollisionsDisabler.Remove(carriedObject);
    Socket.OnReleasedMessage(carriedObject, HandType.UNDEFINED);

    // Only carriedObject is cleared; carriedRigidbody stays set and is still used by the network
    // release below.
    carriedObject = null;

    if (NetworkPlayer.IsClientOnly) {
      NetworkPlayer.Release(0, carriedRigidbody.velocity, carriedRigidbody.angularVelocity);
      carriedRigidbody.isKinematic = true;
      NetworkPlayer.SetFlexGrabbed(carriedRigidbody.gameObject, false);
    }
  }

  void ResetRotation() {
    // The rotation is the inverse of the Selectable's grabRotation in the camera frame; the
    // default 180° yaw is its own inverse.
    rotation = Quaternion.Inverse(Quaternion.Euler(carriedObject.GetComponent<Selectable>().grabRotation));
  }

  public static void SetRotationOverrideOffset(Quaternion offset) {
    // Takes effect on the next physics step, which rotates toward the offset applied to the
    // current world rotation.
    Instance.rotationOverride = offset * carriedRigidbody.rotation;
  }

  void FixedUpdate() {
    if (carriedObject && carriedRigidbody) {
      Vector3 oldCenter = carriedRigidbody.worldCenterOfMass;
      // The pivot is the hand on client-only players and the center of mass otherwise.
      Quaternion rotationRelativeToCamera = Quaternion.LookRotation(playerCameraTransform.position -
                                                                    (NetworkPlayer.IsClientOnly
                                                                      ? hand.position
                                                                      : oldCenter));
      Quaternion oldRotation = rotation;
      Vector2 rotationDelta = Vector2.zero;

      // Rotation is moved into the camera-aligned frame here and back out on the line that
      // multiplies by the inverse, so input turns the object about the view's axes.
      rotation *= rotationRelativeToCamera;

      // 2D mode (modifier B without A) rolls about the view axis; otherwise mouse input turns the
      // object in 3D with modifier A held or in VR.
      bool is2DRotating = InputManager.GetButton(Button.RotateObjectModifierB) &&
                          !InputManager.GetButton(Button.RotateObjectModifierA);
      if (is2DRotating) {
        rotationDelta.x += InputManager.GetAnalog(Analog.RotateObjectMouse).x;
      } else if (InputManager.GetButton(Button.RotateObjectModifierA) || PlayerVRSetup.VREnabled) {
        rotationDelta += InputManager.GetAnalog(Analog.RotateObjectMouse);
      }

      if (!GameSystem.ControlledSystem) {
        if (is2DRotating) {
          // In FixedUpdate, deltaTime equals fixedDeltaTime, so at 0.02 s the factor is 1.2. In 2D
          // mode the larger stick axis wins: horizontal rolls the object, vertical changes
          // distance by 0.02 per unit.
          Vector2 r = InputManager.GetAnalog(Analog.RotateObjectController) * Time.deltaTime * 60f;
          if (Mathf.Abs(r.x) > Mathf.Abs(r.y)) {
            rotationDelta.x += r.x;
          } else {
            HandDistance += r.y * .02f;
          }
        } else if ((PlayerVRSetup.VREnabled &&
                    (!Settings.SmoothRotation && !InputManager.GetButton(Button.UberModifier))) ||
                   (InputManager.GetButton(Button.RotateObjectModifierB) &&
                    InputManager.GetButton(Button.RotateObjectModifierA))) {
          rotationDelta += InputManager.GetAnalog(Analog.RotateObjectController) * Time.deltaTime * 60f;
        }
      }

      // Each unit of input turns the object 10 degrees.
      if (is2DRotating) {
        // Rotating to inplane rotation
        rotation = Quaternion.Euler(0f, 0f, rotationDelta.x * 10f) * rotation;
      } else {
        // 3D rotating
        rotation = Quaternion.Euler(-rotationDelta.y * 10f, -rotationDelta.x * 10f, 0) * rotation;
      }

      rotation *= Quaternion.Inverse(rotationRelativeToCamera);

      if (faceCameraY) {
        rotateTo = rotationRelativeToCamera * rotation;
      } else {
        // Without faceCameraY only the camera's yaw follows the player, so pitching the view does
        // not tilt the object.
        rotateTo = Quaternion.Euler(0f, rotationRelativeToCamera.eulerAngles.y, 0f) * rotation;
      }

      if (rotationOverride != null) {
        // The override replaces this step's target, and the rotation is put back, so rotation
        // input for this step is dropped.
        rotateTo = (Quaternion) rotationOverride;
        rotation = oldRotation;
        rotationOverride = null;
      }

      // Move rotation
      carriedRigidbody.angularVelocity = Utils.RotationDelta(carriedRigidbody.rotation,
                                                             Quaternion.Lerp(carriedRigidbody.rotation,
                                                                             rotateTo,
                                                                             Time.fixedDeltaTime * 10f));
      angularVelocity = (carriedRigidbody.rotation * Quaternion.Inverse(lastRotation)).ToEulerAnglesLoop();
      lastRotation = carriedRigidbody.rotation;

      // Move position
      carriedRigidbody.MovePosition(carriedRigidbody.position + (oldCenter - carriedRigidbody.worldCenterOfMass));
      LimitHandDistance();

      Vector3 toHand = hand.position - carriedRigidbody.worldCenterOfMass;
      // Velocity closes 20% of the gap to the hand per step (15% on client-only). The host adds
      // the player's velocity so the object keeps up while walking.
      carriedRigidbody.velocity = toHand / Time.fixedDeltaTime * (NetworkPlayer.IsClientOnly ? .15f : .2f);

      if (!NetworkPlayer.IsClientOnly) {
        carriedRigidbody.velocity += PlayerController.Rigidbody.velocity;
      }

      // An object more than 1.3 away from the hand for over 0.3 s in a row is stopped and dropped;
      // coming back in range resets the timer.
      if (toHand.magnitude > 1.3f) {
        stuckTimer += Time.fixedDeltaTime;
        if (stuckTimer > .3f) {
          stuckTimer = 0f;
          carriedRigidbody.velocity = Vector3.zero;
          Release();
        }
      } else if (stuckTimer > 0f) {
        stuckTimer = 0f;
      }

      if (NetworkPlayer.IsClientOnly) {
        NetworkPlayer.SetGrabData(0, hand.position, rotateTo);
      }
    }
  }

  /// <summary>
  /// The clamps run in order and the last one wins. The hand may lead the object by at most 0.25;
  /// past that it snaps to 0.1 beyond, so object at 0.8 with hand at 1.1 gives 0.9. Then the hand
  /// is capped at 1.62 and kept at least closestDistance plus front, so the minimum wins over the
  /// cap.
  /// </summary>
  void LimitHandDistance() {
    float distanceToCenter = Vector3.Distance(playerCameraTransform.position,
                                              carriedRigidbody.worldCenterOfMass);
    if (HandDistance - distanceToCenter > .25f) {
      HandDistance = distanceToCenter + .1f;
    }

    if (HandDistance > 1.62f) {
      HandDistance = 1.62f;
    }

    if (HandDistance < closestDistance + grabBounds.front) {
      HandDistance = closestDistance + grabBounds.front;
    }
  }

  /// <summary>
  /// Measures the renderers in camera-aligned axes by briefly rotating and moving the object's
  /// transform, then putting them back. An object with no renderers leaves grabBounds unchanged.
  /// </summary>
  void UpdateBounds(bool previewRotation = false, bool debugMode = false) {
    if (carriedObject && carriedRigidbody) {
      carriedObject.GetComponentsInChildren(childRenderers);
      if (childRenderers.Count <= 0) {
        return;
      }

      Vector3 currPos = carriedObject.transform.position;
      Quaternion currRot = carriedObject.transform.rotation;
      Vector3 currCenterOfMass = carriedRigidbody.worldCenterOfMass;

      // Collects bounds at origin with identity rotation for the second debug cube, then restores
      // the pose.
      if (debugMode) {
        carriedObject.transform.position = Vector3.zero;
        carriedObject.transform.rotation = Quaternion.identity;

        debugBounds = new Bounds(carriedRigidbody.worldCenterOfMass, Vector3.zero);
        foreach (Renderer renderer in childRenderers) {
          debugBounds.Encapsulate(renderer.bounds);
        }

        carriedObject.transform.position = currPos;
        carriedObject.transform.rotation = currRot;
      }

      carriedObject.transform.rotation =
        Quaternion.Inverse(playerCameraTransform.rotation) * carriedObject.transform.rotation;
      if (previewRotation) {
        // The preview uses the pose Grab is about to give the object rather than its current one,
        // with pitch cancelled when it does not face camera pitch.
        carriedObject.transform.rotation = Quaternion.Euler(0f, 180f, 0f) * rotation;
        if (!faceCameraY) {
          carriedObject.transform.rotation = Quaternion.Euler(-playerCameraTransform.rotation.ToEulerAnglesLoop().x, 0f, 0f) * carriedObject.transform.rotation;
        }
      }
      // Centers the object's center of mass on the origin.
      carriedObject.transform.position -= carriedRigidbody.worldCenterOfMass;

      Bounds bounds = childRenderers[0].bounds;
      for (int i = 1; i < childRenderers.Count; i++) {
        bounds.Encapsulate(childRenderers[i].bounds);
      }

      // front is half the depth toward the camera, width and height are full sizes, and distance
      // is the gap from the camera to the front face.
      grabBounds.front = bounds.extents.z;
      grabBounds.width = bounds.size.x;
      grabBounds.height = bounds.size.y;
      grabBounds.distance = Vector3.Distance(currCenterOfMass, playerCameraTransform.position) - grabBounds.front;

      if (debugMode) {
        if (debugCube1 == null) {
          debugCube1 = GameObject.CreatePrimitive(PrimitiveType.Cube).transform;
          debugCube2 = GameObject.CreatePrimitive(PrimitiveType.Cube).transform;
          debugCube1.name = "DebugCube1";
          debugCube2.name = "DebugCube2";
          debugCube1.GetComponent<Collider>().enabled = false;
          debugCube2.GetComponent<Collider>().enabled = false;

          Material debugMaterial = debugCube1.GetComponent<Renderer>().material;
          Material debugMaterial2 = debugCube2.GetComponent<Renderer>().material;
          debugMaterial.SetOverrideTag("RenderType", "Transparent");
          debugMaterial.SetInt("_SrcBlend", 1);
          debugMaterial.SetInt("_DstBlend", 10);
          debugMaterial.SetInt("_ZWrite", 0);
          debugMaterial.DisableKeyword("_ALPHATEST_ON");
          debugMaterial.DisableKeyword("_ALPHABLEND_ON");
          debugMaterial.EnableKeyword("_ALPHAPREMULTIPLY_ON");
          debugMaterial.renderQueue = 3000;
          debugMaterial.EnableKeyword("_EMISSION");
          debugMaterial.SetFloat("_Glossiness", 0f);
          debugMaterial.color = new Color(0f, 1f, 0.392f, .098f);
          debugMaterial.SetColor("_EmissionColor", new Color(0f, .23f, 0));
          debugMaterial2.CopyPropertiesFromMaterial(debugMaterial);
          debugMaterial2.color = new Color(1f, 0f, 0.392f, .098f);
          debugMaterial2.SetColor("_EmissionColor", new Color(.23f, 0f, 0));
        }

        // Maps the camera-space bounds back to world space around the real position.
        debugCube1.position = currPos - playerCameraTransform.rotation *
          (carriedObject.transform.position - bounds.center);
        debugCube1.rotation = playerCameraTransform.rotation;
        debugCube1.localScale = bounds.size;

        debugCube2.position = currPos + currRot * debugBounds.center;
        debugCube2.rotation = currRot;
        debugCube2.localScale = debugBounds.size;
      }

      // Restores the real pose before physics sees the temporary one.
      carriedObject.transform.position = currPos;
      carriedObject.transform.rotation = currRot;
    }
  }

  /// <summary>
  /// Camera-aligned size of the carried object in world units, filled by UpdateBounds.
  /// </summary>
  class GrabBounds {
    public float distance;
    public float front;
    public float height;
    public float width;
  }
}
