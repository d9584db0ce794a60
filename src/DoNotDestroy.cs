using UnityEngine;

/// <summary>
/// Keeps its object alive across scene loads, e.g. the object the AWS SDK initializer lives on.
/// </summary>
public class DoNotDestroy : MonoBehaviour
{
    private void Awake()
    {
        DontDestroyOnLoad(gameObject);
    }
}
