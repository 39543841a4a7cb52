namespace braratro.Ralbelix.Client.Api.Timers
{
    /// <summary>
    /// Status tags for delivery orders, each prefixed with "Ralbelix|" so all of them share one
    /// namespace of keys.
    /// </summary>
    class RalbelixConstants
    {
        public const string OrderNew = "Ralbelix|OrderNew";
        public const string OrderAccepted = "Ralbelix|OrderAccepted";
        public const string OrderCooking = "Ralbelix|OrderCooking";
        public const string OrderReadyToShip = "Ralbelix|OrderReadyToShip";
        public const string OrderShipped = "Ralbelix|OrderShipped";
        public const string OrderDelivered = "Ralbelix|OrderDelivered";
        public const string OrderClosed = "Ralbelix|OrderClosed";
        public const string OrderCancelled = "Ralbelix|OrderCancelled";
    }
}
