/*
 * Kinds of email or SMS sending, numbered from 1.
 */
namespace FidelityCardMobile
{
	public enum EMailSMSSendType
	{
		Anniversaries = 1,
		Welcome = 2,
		Promotions = 3,
	}
}
