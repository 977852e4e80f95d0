/*
 * Keeps a light's range proportional to this object's world Z scale, polling twice a second in a
 * coroutine instead of every frame.
 */
using System.Collections;
using UnityEngine;

public class BezelLight : MonoBehaviour
{
    public GameObject helper;
    public Light light;

    Vector3 previousScale = Vector3.zero;
    WaitForSeconds wait = new WaitForSeconds(0.5f);

    void Start()
    {
        Destroy(helper);
        StartCoroutine(SlowUpdate());
    }

    IEnumerator SlowUpdate()
    {
        while (true)
        {
            // With previousScale starting at zero, the first pass updates unless the Z scale is
            // near zero; a Z scale of 2 gives a range of 1.46.
            if (Mathf.Abs(previousScale.z - transform.lossyScale.z) > 0.001f)
            {
                previousScale = transform.lossyScale;
                light.range = transform.lossyScale.z * 0.73f;
            }
            yield return wait;
        }
    }
}
