/*
 * How the missions screen is laid out on one UI platform: the frame of its root, page scroll and
 * content, and the page scroll's bottom margin for a safe-area inset.
 */
using UnityEngine.UIElements;

namespace UR.Game.Screens.MissionsScreen
{
	public interface IMissionsViewComposition
	{
		void Frame(VisualElement root, ScrollView scroll, VisualElement content);
		float ScrollBottom(float safeBottom);
	}
}
