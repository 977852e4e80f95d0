/*
 * Deactivates its own GameObject as soon as the component wakes.
 */
using UnityEngine;

public class Disabler : MonoBehaviour
{
    void Awake()
    {
        gameObject.SetActive(false);
    }
}
