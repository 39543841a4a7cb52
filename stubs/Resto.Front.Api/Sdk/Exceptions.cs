// STAND-IN for the POS front SDK (Resto.Front.Api): only what the plug-in calls, written from its callers.
// Exceptions the plug-in throws to the front or catches from it.
using System;

namespace Resto.Front.Api.Exceptions
{
    /// <summary>Thrown by a payment system: the payment action failed; the message is shown to the cashier.</summary>
    [Serializable]
    public class PaymentActionFailedException : Exception
    {
        public PaymentActionFailedException(string message) : base(message) { }
    }

    /// <summary>Thrown by a payment system: the cashier cancelled the payment action.</summary>
    [Serializable]
    public class PaymentActionCancelledException : Exception
    {
        public PaymentActionCancelledException() : base("Payment action cancelled.") { }
    }

    /// <summary>Thrown by the front when the plug-in's licence does not allow an operation.</summary>
    [Serializable]
    public class LicenseRestrictionException : Exception
    {
        public LicenseRestrictionException(string message) : base(message) { }
    }

    /// <summary>Thrown by IOperationService.RegisterPaymentSystem when the system cannot be registered.</summary>
    [Serializable]
    public class PaymentSystemRegistrationException : Exception
    {
        public PaymentSystemRegistrationException(string message) : base(message) { }
    }
}
