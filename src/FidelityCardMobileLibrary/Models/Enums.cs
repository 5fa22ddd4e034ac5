using System;

namespace FidelityCardMobileLibrary.Models
{
	public static class Enums
	{
		/// <summary>
		/// Bit flags of what the customer receives by SMS or e-mail.
		/// </summary>
		[Flags]
		public enum SMSSendType
		{
			BirthDay = 1,
			Credit = 2,
			Purchases = 4
		}

		/// <summary>
		/// The values of Reward.ClaimingMode, as in ClaimingModeType.
		/// </summary>
		public enum RewardClaimingMode
		{
			PointsOnly = ClaimingModeType.Point,
			ContribuitionRequired = ClaimingModeType.PointsWithClaime,
			ContribuitionOptional = ClaimingModeType.Both
		}

		/// <summary>
		/// The values of Product.ProductType, as in ProductsType: a service has no stock and is
		/// always available.
		/// </summary>
		public enum ProductType
		{
			StaticGood = ProductsType.Service
		}
	}
}
