/*
 * What changed in the progressed-missions state: a toast to paint, the toast to fade out, or the
 * objective list to open.
 */
using System;

namespace UR.Game.Screens.ProgressedMissions
{
	[Flags]
	public enum ProgressedMissionsChange
	{
		Toast = 1,
		Dismissed = 2,
		ObjectiveList = 4,
	}
}
