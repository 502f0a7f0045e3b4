/*
 * The fight in progress, as the fight scene sets it: the current battle, whether it is still being
 * played (a fight lasts MaxRound rounds), and whether the fight scene is open.
 */
using UnityEngine;

public class BattleMng : MonoBehaviour
{
    const int ROUNDS = 4;

    public static BattleMng Instance { get; private set; }

    public static class Presentation
    {
        public static bool SceneOpen;
    }

    public Battle CurrentBattle { get; set; }

    void Awake()
    {
        Instance = this;
    }

    public bool IsInActiveBattle()
    {
        return CurrentBattle != null && CurrentBattle.Round <= MaxRound();
    }

    public int MaxRound()
    {
        return ROUNDS;
    }
}
