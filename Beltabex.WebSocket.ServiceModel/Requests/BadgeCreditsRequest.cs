/*
 * Pairs a command enum with the parameters for badge credit operations. CommandType is nullable,
 * so an unset command stays null instead of defaulting to ReadBadgeNumber.
 */
using System;

namespace Beltabex.WebSocket.ServiceModel.Requests
{
    public enum BadgeCreditsCommandType
    {
        ReadBadgeNumber,
        ReadValues,
        WriteValues,
        WaitForBadge,
        StopWaitingForBadge
    }

    public class BadgeCreditsRequest
    {
        public BadgeCreditsCommandType? CommandType { get; set; }
        public String SectorAddress { get; set; }
        public String SectorPassword { get; set; }
        public Int32 Offset { get; set; }
        public Int32 Length { get; set; }
        public String Values { get; set; }
    }
}
