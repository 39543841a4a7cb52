// STAND-IN for the POS front SDK (Resto.Front.Api): only what the plug-in calls, written from its callers.
// Typed access to a payment's custom and rollback data (IPaymentDataContext).
using Resto.Front.Api.Data.Payments;

namespace Resto.Front.Api.Extensions
{
    public static class PaymentDataContextExtensions
    {
        /// <returns>The stored custom data, or default when none (or another type) is stored.</returns>
        public static T GetCustomData<T>(this IPaymentDataContext context) =>
            context.CustomData is T data ? data : default(T);

        public static void SetCustomData<T>(this IPaymentDataContext context, T data) =>
            context.CustomData = data;

        /// <returns>The stored rollback data, or default when none (or another type) is stored.</returns>
        public static T GetRollbackData<T>(this IPaymentDataContext context) =>
            context.RollbackData is T data ? data : default(T);

        public static void SetRollbackData<T>(this IPaymentDataContext context, T data) =>
            context.RollbackData = data;
    }
}
