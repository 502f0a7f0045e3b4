/*
 * Holds the logged-in player, loaded from the server's "player.get" call.
 */
using UnityEngine;

public class PlayerMng : MonoBehaviour
{
    public static PlayerMng Instance { get; private set; }

    public Player Player { get; private set; }

    public bool IsConnected
    {
        get { return Player != null && ServerMng.Instance != null && !string.IsNullOrEmpty(ServerMng.Instance.AccessToken); }
    }

    void Awake()
    {
        Instance = this;
    }

    // The answer is dropped when the caller is gone by the time it arrives.
    public void LoadPlayer(GameObject caller)
    {
        API.DoSingleApiCall(new APICall("player.get", null, (data, errors) =>
        {
            if (caller == null) return;
            if (errors != null && errors.HasErrors()) { Debug.LogError("[PlayerMng] player.get refused: " + errors.Errors[0]); return; }
            Player = new Player(data);
            Debug.Log("[PlayerMng] logged in as " + Player.Name + " (level " + Player.LevelNumber + ")");
        }));
    }

    public void Unload()
    {
        Player = null;
    }
}
