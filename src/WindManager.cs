/*
 * Changes the particle wind direction every 5–59 seconds of real time. When the new direction on
 * an axis has the same sign as the current one, it first pushes the opposite way for half a
 * second, then settles on the new value.
 */
using System.Collections;
using UnityEngine;

public class WindManager : MonoBehaviour
{
    public ParticleSystemForceField forceField;
    public float maxStrength = 0.3f;
    WaitForSecondsRealtime waitReverse = new WaitForSecondsRealtime(0.5f);
    Vector3 direction = Vector3.zero;

    IEnumerator Start()
    {
        while (true)
        {
            // Each axis is picked separately from -maxStrength to maxStrength, and Y is always 0.
            direction = new Vector3(Random.Range(-maxStrength, maxStrength), 0, Random.Range(-maxStrength, maxStrength));
            // Mathf.Sign gives 1 for 0, so a zero force counts as positive.
            if (Mathf.Sign(forceField.directionX.constant) == Mathf.Sign(direction.x))
            {
                // A reverse gust scaled from the current force, e.g. current 0.2 and new 0.1 give
                // 0.2 * -4 + 0.1 = -0.7.
                forceField.directionX = forceField.directionX.constant * -4f + direction.x;
            }
            else
            {
                forceField.directionX = direction.x;
            }

            if (Mathf.Sign(forceField.directionZ.constant) == Mathf.Sign(direction.z))
            {
                forceField.directionZ = forceField.directionZ.constant * -4f + direction.z;
            }
            else
            {
                forceField.directionZ = direction.z;
            }
            yield return waitReverse;

            forceField.directionX = direction.x;
            forceField.directionZ = direction.z;
            // The integer overload excludes its maximum, so the pause is 5 to 59 seconds.
            yield return new WaitForSecondsRealtime(Random.Range(5, 60));
        }
    }
}
