/*
 * Separates products from services, with values 1 and 2.
 */
namespace FidelityCardMobileLibrary.Models
{
    public enum ProductsType
    {
        Product = 1,
        Service = 2

    }

    
}
