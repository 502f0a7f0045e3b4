/*
 * The progressed-missions view's layout for a platform: mounting builds the toast through the
 * host; on the fight result the toast keeps a gap from the mode logo, or else sits at fixed
 * offsets from the top-right corner, closer in on a phone.
 */
namespace UR.Game.Screens.ProgressedMissions
{
	public sealed class ProgressedMissionsUITKViewComposition : IProgressedMissionsUITKViewComposition
	{
		private readonly IProgressedMissionsUITKViewCompositionHost host;
		private readonly UiPlatform platform;

		public ProgressedMissionsUITKViewComposition(IProgressedMissionsUITKViewCompositionHost host, UiPlatform platform)
		{
			this.host = host;
			this.platform = platform;
		}

		public void Mount()
		{
			host.MountToast();
		}

		public void MissionShown(PlayerMission m)
		{
		}

		public float ResultToastLogoGap => platform == UiPlatform.Phone ? 8f : 16f;
		public float ResultToastTop => platform == UiPlatform.Phone ? 8f : 24f;
		public float ResultToastRight => platform == UiPlatform.Phone ? 8f : 24f;
	}
}
