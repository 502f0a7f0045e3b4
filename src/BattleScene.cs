/*
 * The fight scene's root behaviour: Instance is set while the fight scene is open.
 */
using UnityEngine;

public class BattleScene : MonoBehaviour
{
    public static BattleScene Instance { get; private set; }

    void Awake() => Instance = this;

    void OnDestroy()
    {
        if (Instance == this) Instance = null;
    }
}
