/*
 * Bit flags, each a distinct power of two, so settings combine with bitwise OR; for example, 4 | 8
 * gives 12.
 */
using System;

namespace FidelityCardMobileLibrary.API
{
	[Flags]
	public enum BussinessAdministratorFlags
	{
		RegisteredByFacebook = 1,
		IsActiveACircuit = 2,
		HandleOnlyCompanyCustomers = 4,
		HandleOnlyCompanySubscription = 8,
		HandleOnlyCompanyRepeatedPuchases = 16,
		HandleOnlyCompanyProducts = 32,
		HandleOnlyCompanyRewards = 64,
		HandleOnlyCompanyPreferences = 128,
		RechargeablePointDistribuition = 256,
		HandleOnlyCompanyGroups = 512,
		HandleOnlyCompanyOperators = 1024,
		IndipendentCompanySMSCredit = 2048,

	}
}
