/*
 * Holds messaging-screen options; notification pages default to ten entries.
 */
using UnityEngine;

namespace UR.Game.Screens.MessagingSheet
{
	public sealed class MessagingCaps
	{
		public bool ClubChatOnly;

		public bool SiteConvRows;

		public int NotifPageSize = 10;

		public MessagingCaps() { }
	}
}
