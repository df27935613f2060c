using UnityEngine;

/// <summary>
/// A component that the scene holds once; Instance finds it.
/// </summary>
public class MonoSingleton<T> : MonoBehaviour where T : MonoSingleton<T>
{
    public static T Instance => FindObjectOfType<T>();
}
