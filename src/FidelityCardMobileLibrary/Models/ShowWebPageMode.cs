/*
 * When a web page is shown: never, first login, always.
 */
namespace FidelityCardMobileLibrary.Models
{
	public enum ShowWebPageMode
	{
		Never = 0,
		OnFirstLogin = 1,
		Always = 2
	}
}
