/* Stand-in for the game's server: the deck formats and the logged-in player's deck, and the call that checks the deck
 * against a format's rules. Every answer is computed from the request and this state.
 *
 * Calls:  decks.format {id} -> {format: {id, name, criteria: [{description, met}]}}
 *         rules: {kind: "size", value} the deck holds exactly value cards; {kind: "maxLevel", value} no card above that
 *         level; {kind: "owned"} every card of the deck is in the player's collection.
 * Error ids: 50 unknown_format.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
    public sealed partial class Server
    {
        readonly Dictionary<int, JsonObject> deckFormats = new Dictionary<int, JsonObject>();
        List<int> deck;

        void SeedDecks(JsonObject seed)
        {
            foreach (JsonObject f in seed["deckFormats"].AsArray().Select(n => n.DeepClone().AsObject())) deckFormats[Int(f, "id")] = f;
            deck = seed["deck"].AsArray().Select(n => (int)n).ToList();
            handlers["decks.format"] = DeckFormat;
        }

        JsonObject DeckFormat(int player, JsonObject p)
        {
            if (!deckFormats.TryGetValue((int)Long(p, "id"), out JsonObject format)) throw new CallError(50, "unknown_format");
            JsonArray criteria = new JsonArray();
            foreach (JsonObject rule in format["rules"].AsArray().Cast<JsonObject>())
            {
                int value = Int(rule, "value");
                (string description, bool met) = Str(rule, "kind") switch
                {
                    "size" => ("Exactly " + value + " cards in the deck (" + deck.Count + " now)", deck.Count == value),
                    "maxLevel" => ("No card above <sprite name=star> " + value, deck.All(id => Int(cards[id], "level") <= value)),
                    "owned" => ("Only cards from your collection", deck.All(id => collection.Any(c => (int)c == id))),
                    _ => throw new CallError(1, "invalid_params")
                };
                criteria.Add(new JsonObject { ["description"] = description, ["met"] = met });
            }
            return new JsonObject { ["format"] = new JsonObject { ["id"] = Int(format, "id"), ["name"] = Str(format, "name"), ["criteria"] = criteria } };
        }
    }
}
