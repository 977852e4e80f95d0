using System;
using System.Collections;
using UnityEngine;

// Runs coroutines for static code and for objects that may be disabled or destroyed before the
// coroutine ends. It lives across scene loads and is made on first use when the scene has none.
public class CoroutineManager : MonoBehaviour
{
    static CoroutineManager instance;

    public static CoroutineManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType<CoroutineManager>();
            }
            if (instance == null)
            {
                instance = new GameObject("CoroutineManager").AddComponent<CoroutineManager>();
            }
            return instance;
        }
    }

    void Awake()
    {
        if (instance != null && instance != this)
        {
            Destroy(this);
            return;
        }
        instance = this;
        DontDestroyOnLoad(gameObject);
    }

    public static Coroutine Start(IEnumerator routine)
    {
        return Instance.StartCoroutine(routine);
    }

    // Calls the action after the given seconds of game time.
    public void Invoke(Action action, float delay)
    {
        StartCoroutine(InvokeCoroutine(action, delay));
    }

    IEnumerator InvokeCoroutine(Action action, float delay)
    {
        yield return new WaitForSeconds(delay);
        action();
    }
}
