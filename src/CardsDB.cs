/*
 * The player's card collection, by card ID, and the number of cards in the game. It is loaded from
 * the server the first time it is asked for while a player is logged in; Instance stays null until
 * it has come.
 */
using System.Collections.Generic;

public class CardsDB
{
    static CardsDB instance;
    static bool loading;

    int totalCards;

    public Dictionary<int, Card> CollectionCards { get; } = new Dictionary<int, Card>();

    public int GetTotalOwnedDistinct() => CollectionCards.Count;

    public int GetTotalCards() => totalCards;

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
            var db = new CardsDB { totalCards = d.Get<int>("total") };
            foreach (Card c in ServerCalls.List(d, "cards", c => new Card(c))) db.CollectionCards[c.ID] = c;
            instance = db;
            loading = false;
        }, _ => loading = false);
    }
}
