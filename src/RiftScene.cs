/*
 * The Rift scene's root behaviour: Instance is set while the Rift is open.
 */
using UnityEngine;

public class RiftScene : MonoBehaviour
{
    public static RiftScene Instance { get; private set; }

    void Awake() => Instance = this;

    void OnDestroy()
    {
        if (Instance == this) Instance = null;
    }
}
