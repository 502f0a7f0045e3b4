/*
 * What changed on the missions screen, as flags. The presenter raises one set of names and the
 * view tests the other, so each pair shares its bits; a filter change also redraws the list.
 */
using System;

namespace UR.Game.Screens.MissionsScreen
{
	[Flags]
	public enum MissionsChange
	{
		None = 0,
		State = 1,
		SeasonInfos = 2,
		TabSelection = 4,
		MissionList = 8,
		FilterChips = 16,
		Track = 32,
		Contract = 64,
		Dares = 128,
		Story = 256,

		Loaded = State,
		Season = SeasonInfos,
		Tabs = TabSelection,
		List = MissionList,
		Filters = FilterChips | MissionList,
	}
}
