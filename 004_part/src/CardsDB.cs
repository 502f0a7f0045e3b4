/*
 * The player's card collection, by card ID. It is loaded from the server the first time it is
 * asked for while a player is logged in; Instance stays null until it has come.
 */
using System.Collections.Generic;

public class CardsDB
{
    static CardsDB instance;
    static bool loading;

    public Dictionary<int, Card> CollectionCards { get; } = new Dictionary<int, Card>();

    public static CardsDB Instance
    {
        get
        {
            if (instance == null && !loading && PlayerMng.Instance != null && PlayerMng.Instance.Player != null) Load();
            return instance;
        }
    }

    static void Load()
    {
        loading = true;
        ServerCalls.Send("cards.collection", null, d =>
        {
            var db = new CardsDB();
            foreach (Card c in ServerCalls.List(d, "cards", c => new Card(c))) db.CollectionCards[c.ID] = c;
            instance = db;
            loading = false;
        }, _ => loading = false);
    }
}
