using System.Collections;
using UnityEngine;

/// <summary>
/// Runs coroutines for code that has no MonoBehaviour of its own (actions, file data, playables),
/// on a GameObject that survives scene loads. It is created on first use.
/// </summary>
public class DECoroutineRunner : MonoBehaviour
{
    private static DECoroutineRunner instance;

    public static DECoroutineRunner Instance
    {
        get
        {
            // Unity's bool check also treats a destroyed runner as missing, so a new one is
            // created in that case.
            if (instance) return instance;

            var go = new GameObject("DECoroutineRunner");
            DontDestroyOnLoad(go);
            instance = go.AddComponent<DECoroutineRunner>();
            return instance;
        }
    }

    private void Awake()
    {
        // Keeps a single runner: any later duplicate destroys its own GameObject.
        if (instance && instance != this)
        {
            Destroy(gameObject);
            return;
        }

        instance = this;
    }

    public static Coroutine Run(IEnumerator routine)
    {
        return Instance.StartCoroutine(routine);
    }

    public static void Stop(Coroutine coroutine)
    {
        // Does nothing when no runner has been created yet.
        if (coroutine != null && instance)
        {
            instance.StopCoroutine(coroutine);
        }
    }
}
