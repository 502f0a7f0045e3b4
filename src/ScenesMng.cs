/*
 * Knows which scene is loaded ("Home", "Fight", "Rift", or a screen's scene); Load switches it.
 */
using UnityEngine;

public class ScenesMng : MonoBehaviour
{
    public static ScenesMng Instance { get; private set; }

    public string CurrentScene { get; private set; } = "Home";

    void Awake()
    {
        Instance = this;
    }

    public void Load(string scene)
    {
        CurrentScene = scene;
        Debug.Log("[ScenesMng] scene " + scene);
    }
}
