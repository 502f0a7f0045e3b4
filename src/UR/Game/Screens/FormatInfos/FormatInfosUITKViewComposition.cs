/*
 * The format infos view's layout: the same bottom sheet on every platform, built through the host.
 */
namespace UR.Game.Screens.FormatInfos
{
	public sealed class FormatInfosUITKViewComposition : IFormatInfosUITKViewComposition
	{
		private readonly IFormatInfosUITKViewCompositionHost host;

		public FormatInfosUITKViewComposition(IFormatInfosUITKViewCompositionHost host)
		{
			this.host = host;
		}

		public void Mount()
		{
			host.MountSheet();
		}
	}
}
