using System;

namespace braratro.Ralbelix.Client.Api.Timers.DTOs
{
    /// <summary>
    /// A product size with its price; SizeId is null for a product without sizes.
    /// </summary>
    public class SizePrice
    {
        public Guid? SizeId { get; set; }
        public Price Price { get; set; }
    }

    public class Price
    {
        public decimal CurrentPrice { get; set; }
    }
}
