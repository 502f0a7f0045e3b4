/*
 * A deck format as the server checks it against the player's deck: its name and its criteria,
 * each met or not. Load asks the server for one format by ID.
 */
using System;
using System.Collections.Generic;

namespace UR.Game.Screens.FormatInfos
{
	public sealed class DeckFormat
	{
		public int ID { get; }
		public string Name { get; }
		public List<FormatCriterion> Criteria { get; }

		public DeckFormat(Data data)
		{
			ID = data.Get<int>("id");
			Name = data.Get<string>("name");
			Criteria = ServerCalls.List(data, "criteria", c => new FormatCriterion(c.Get<string>("description"), !c.Get<bool>("met")));
		}

		public static void Load(int id, Action<DeckFormat> done)
		{
			ServerCalls.Send("decks.format", new Dictionary<string, object> { ["id"] = id }, d => done(new DeckFormat(d.GetData("format"))));
		}
	}
}
