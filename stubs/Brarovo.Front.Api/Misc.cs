// Stand-in for the host till program's plug-in API (the host is not rebuilt): the view manager,
// the exceptions and the attributes the plug-in uses.
using System;

namespace Brarovo.Front.Api.UI
{
    /// <summary>The host's dialogs; each call blocks until the cashier answers.</summary>
    public interface IViewManager
    {
        string ShowKeyboard(string title, string editedValue = "", bool isNumPadKeyboard = false, int maxLenght = 255,
            bool isPasswordKeyboard = false, bool showSwitchKeyboardButton = false);
        bool ShowYesNoPopup(string title, string message);
        bool ShowOkCancelPopup(string title, string message);
        void ShowOkPopup(string title, string message);
        void ChangeProgressBarMessage(string message);
    }
}

namespace Brarovo.Front.Api.Exceptions
{
    /// <summary>A cash register operation failed; the host shows the message to the cashier.</summary>
    public class DeviceException : Exception
    {
        public DeviceException(string message) : base(message) { }
        public DeviceException(string format, params object[] args) : base(string.Format(format, args)) { }
    }

    public class PluginSettingsException : Exception
    {
        public PluginSettingsException(string message) : base(message) { }
    }

    public class LicenseRestrictionException : Exception
    {
        public LicenseRestrictionException(string message) : base(message) { }
    }

    public class PaymentSystemRegistrationException : Exception
    {
        public PaymentSystemRegistrationException(string message) : base(message) { }
    }

    /// <summary>The entity was changed by someone else since it was read.</summary>
    public class EntityModifiedException : Exception
    {
        public EntityModifiedException(string message) : base(message) { }
    }

    public class ExternalOperationFailedException : Exception
    {
        public ExternalOperationFailedException(string message, Exception inner = null) : base(message, inner) { }
    }
}

namespace Brarovo.Front.Api.Attributes
{
    /// <summary>The module id the host licenses the plug-in under.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class PluginLicenseModuleIdAttribute : Attribute
    {
        public PluginLicenseModuleIdAttribute(int moduleId) => ModuleId = moduleId;

        public int ModuleId { get; }
    }
}
