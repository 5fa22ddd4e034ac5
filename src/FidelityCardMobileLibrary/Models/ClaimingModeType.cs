/*
 * Three claiming modes; Both's value 3 is the other two summed.
 */
using Newtonsoft.Json;

namespace FidelityCardMobileLibrary.Models
{
    public enum ClaimingModeType
    {
        Point = 1,
        PointsWithClaime = 2,
        Both = 3
    }
}
