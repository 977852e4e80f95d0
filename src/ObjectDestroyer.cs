using System.Collections;
using UnityEngine;

// Trashes an object: it shrinks into the trash button, then is destroyed for every player.
public static class ObjectDestroyer
{
    public const float Duration = 0.25f;

    public static void Destroy(GameObject gameObject, Vector3 target)
    {
        if (gameObject == null)
        {
            return;
        }

        // The object no longer takes part in physics or grabbing while it shrinks.
        foreach (Rigidbody rigidbody in gameObject.GetComponentsInChildren<Rigidbody>())
        {
            rigidbody.isKinematic = true;
        }
        foreach (Collider collider in gameObject.GetComponentsInChildren<Collider>())
        {
            collider.enabled = false;
        }

        CoroutineManager.Start(Shrink(gameObject, target));
    }

    static IEnumerator Shrink(GameObject gameObject, Vector3 target)
    {
        Transform transform = gameObject.transform;
        Vector3 startPosition = transform.position;
        Vector3 startScale = transform.localScale;

        for (float t = 0f; t < Duration && gameObject != null; t += Time.unscaledDeltaTime)
        {
            float k = t / Duration;
            transform.position = Vector3.Lerp(startPosition, target, k);
            transform.localScale = Vector3.Lerp(startScale, Vector3.zero, k * k);
            yield return null;
        }

        if (gameObject != null)
        {
            gameObject.SetActive(false);
            NetworkSpawner.Destroy(gameObject);
        }
    }
}
