/*
 * Marks an object as selectable and, when grabbable, adds hand grabbing, compound collider and
 * network transform components at Awake. Start runs a loop that checks every 10 seconds whether
 * the object has left a vertical range and, unless this is a client-only player, destroys it.
 * Message sends a named call up the hierarchy by reflection, and OnDestroy removes the object from
 * hover tracking.
 */
using System.Reflection;
using Mirror;
using UnityEngine;

[SelectionBase]
public class Selectable : MonoBehaviour {
  public bool isGrabbable = true;
  public float grabbableDistance = 2f;
  public bool faceCameraY;
  public Vector3 grabRotation = new Vector3(0, 180, 0);
  public bool customUiRotation;
  public Vector3 uiRotation = new Vector3(0, 180, 0);
  [System.NonSerialized]
  public bool zeroGravity;
  WaitForSeconds infiniteFallKillWait = new WaitForSeconds(10f);
  bool _canGrab = true;

  public Vector3 UIRotation {
    get {
      // With customUiRotation off, the UI uses the grab rotation.
      return customUiRotation ? uiRotation : grabRotation;
    }
  }

  public bool Selected {
    get {
      return gameObject == SelectableManager.SelectedObject;
    }
  }

  public bool CanGrab {
    get {
      // Setting true cannot make a non-grabbable object grabbable.
      return _canGrab && isGrabbable;
    }
    set {
      _canGrab = value;
    }
  }

  void Awake() {
    if (isGrabbable) {
      NetworkIdentity networkIdentity;
      HandGrabbable handGrabbable = gameObject.AddComponent<HandGrabbable>();
      handGrabbable.Selectable = this;

      gameObject.AddComponent<ObiCompoundCollider>();

      // A FlexNetworkTransform is added only to networked objects that lack one, and the behaviour
      // cache is rebuilt so the identity includes it.
      if (gameObject.GetComponent(out networkIdentity) && !gameObject.GetComponent<FlexNetworkTransform>()) {
        gameObject.AddComponent<FlexNetworkTransform>();
        networkIdentity.CreateNetworkBehavioursCache();
      }
    }
  }

  System.Collections.IEnumerator Start() {
    while (true) {
      yield return infiniteFallKillWait;

      if (NetworkPlayer.IsClientOnly) {
        continue;
      }

      // Objects below −20 or above 6 in y are destroyed.
      if (transform.position.y < -20f || transform.position.y > 6f) {
        Destroy(gameObject);
      }
    }
  }

  // Send message to parent if possible
  public bool Message(string message) {
    // Walks from this object up through its parents. The first active ISelectableMessage that has
    // the named public method is invoked, with no arguments or with this GameObject, and true is
    // returned. If none has it, the result is false.
    for (Transform current = transform; current != null; current = current.parent) {
      ISelectableMessage element = current.GetComponent<ISelectableMessage>();
      if (element != null && (element as MonoBehaviour).isActiveAndEnabled) {
        MethodInfo methodInfo = element.GetType().GetMethod(message);
        if (methodInfo != null) {
          if (methodInfo.GetParameters().Length == 0) {
            methodInfo.Invoke(element, new object[]{});
          } else {
            methodInfo.Invoke(element, new object[] {gameObject});
          }

          return true;
        }
      }
    }

    return false;
  }

  void OnDestroy() {
    SelectableManager.RemoveHovered(gameObject);
  }
}
