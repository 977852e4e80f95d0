/*
 * Forwards this collider's trigger enter and exit events to delegates that other code assigns, and
 * does nothing when they are unset.
 */
using UnityEngine;

public class OnTriggerListener : MonoBehaviour {
  public delegate void OnTriggerEnterDelegate(Collider other);

  public delegate void OnTriggerExitDelegate(Collider other);

  public OnTriggerEnterDelegate onTriggerEnterDelegate;
  public OnTriggerExitDelegate onTriggerExitDelegate;

  void OnTriggerEnter(Collider other) {
    onTriggerEnterDelegate?.Invoke(other);
  }

  void OnTriggerExit(Collider other) {
    onTriggerExitDelegate?.Invoke(other);
  }
}
