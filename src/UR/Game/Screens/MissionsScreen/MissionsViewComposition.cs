/*
 * The missions screen's layout: the page scroll fills the root, the content takes the platform's
 * class (phone, tablet or desktop), and on a phone the page stops above the dock and the
 * safe-area inset.
 */
using UnityEngine.UIElements;

namespace UR.Game.Screens.MissionsScreen
{
	public sealed class MissionsViewComposition : IMissionsViewComposition
	{
		const float DockHeight = 64f;
		readonly UiPlatform platform;

		public MissionsViewComposition(UiPlatform platform)
		{
			this.platform = platform;
		}

		public void Frame(VisualElement root, ScrollView scroll, VisualElement content)
		{
			scroll.style.flexGrow = 1;
			content.AddToClassList("stage-" + platform.ToString().ToLowerInvariant());
		}

		public float ScrollBottom(float safeBottom)
		{
			return platform == UiPlatform.Phone ? safeBottom + DockHeight : safeBottom;
		}
	}
}
