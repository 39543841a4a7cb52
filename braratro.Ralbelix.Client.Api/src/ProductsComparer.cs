/*
 * Treats two product and amount pairs as equal when their products are equal and ignores the
 * decimal amount, so hashed collections keep one pair per product.
 */
namespace braratro.Ralbelix.Client.Api
{
    using System.Collections.Generic;

    using Resto.Front.Api.Data.Assortment;

    public sealed class ProductsComparer : IEqualityComparer<KeyValuePair<IProduct, decimal>>
    {
        public bool Equals(KeyValuePair<IProduct, decimal> x, KeyValuePair<IProduct, decimal> y)
        {
            return Equals(x.Key, y.Key);
        }

        public int GetHashCode(KeyValuePair<IProduct, decimal> obj)
        {
            return obj.Key.GetHashCode();
        }
    }
}
