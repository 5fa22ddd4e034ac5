/*
 * Three booking statuses with explicit values 1 to 3.
 */
namespace FidelityCardMobileLibrary.Models
{
	public enum BookedStatusType
	{
		BookedByCustomer = 1,
		RequestedToSupplier = 2,
		Available = 3
	}
}
