/*
 * Holds what the format infos sheet shows: the format's title and its criteria, each met or not.
 * Show takes a format and reports the change; no format shows an empty sheet.
 */
using System;
using System.Collections.Generic;

namespace UR.Game.Screens.FormatInfos
{
	public sealed class FormatInfosPresenter : IDisposable
	{
		public event Action<FormatInfosChange> Changed;

		public string Title { get; private set; } = "";
		public List<FormatCriterion> Criteria { get; private set; } = new List<FormatCriterion>();

		public void Show(DeckFormat df)
		{
			Title = df != null ? df.Name ?? "" : "";
			Criteria = df != null && df.Criteria != null ? new List<FormatCriterion>(df.Criteria) : new List<FormatCriterion>();
			Changed?.Invoke(FormatInfosChange.Format);
		}

		public void Dispose()
		{
			Changed = null;
		}
	}
}
