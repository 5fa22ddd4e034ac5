/*
 * Combinable per-customer bit flags, one distinct bit per value.
 */
using System;

namespace FidelityCardMobileLibrary.Models
{
	[Flags]
	public enum CustomerFlags
	{
		UsedMobileApp = 1,
		DontAskForFBLike = 2,
		LikedFBPage = 4,
		AlreadyShowedWebPage = 8,
	}
}
