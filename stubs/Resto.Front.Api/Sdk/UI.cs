// STAND-IN for the POS front SDK (Resto.Front.Api): only what the plug-in calls, written from its callers.
// The front's dialogs (IViewManager), the receipt printer, and the input-dialog settings/results.
using System.Collections.Generic;
using Resto.Front.Api.Data.View;

namespace Resto.Front.Api.UI
{
    public interface IReceiptPrinter
    {
    }

    public interface IViewManager
    {
        /// <returns>The index of the chosen item, or -1 when the cashier cancels.</returns>
        int ShowChooserPopup(string title, IReadOnlyList<string> items);

        bool ShowYesNoPopup(string title, string message);

        void ShowOkPopup(string title, string message);

        /// <returns>Null when the cashier cancels.</returns>
        IInputDialogResult ShowInputDialog(string title, InputDialogTypes type);

        /// <returns>A <see cref="PhoneInputDialogResult"/> or a <see cref="NumberInputDialogResult"/>; null when the cashier cancels.</returns>
        IInputDialogResult ShowExtendedInputDialog(string title, string subtitle, ExtendedInputDialogSettings settings);
    }
}

namespace Resto.Front.Api.Data.View
{
    public enum InputDialogTypes
    {
        Sum
    }

    /// <summary>Which tabs an extended input dialog offers, and their titles.</summary>
    public class ExtendedInputDialogSettings
    {
        public bool EnablePhone { get; set; }
        public bool EnableNumericString { get; set; }
        public string TabTitlePhone { get; set; }
        public string TabTitleNumericString { get; set; }
    }

    public interface IInputDialogResult
    {
    }

    public class PhoneInputDialogResult : IInputDialogResult
    {
        public PhoneInputDialogResult(string phoneNumber)
        {
            PhoneNumber = phoneNumber;
        }

        public string PhoneNumber { get; }
    }

    public class NumberInputDialogResult : IInputDialogResult
    {
        public NumberInputDialogResult(decimal number)
        {
            Number = number;
        }

        public decimal Number { get; }
    }
}
