// STAND-IN for the POS front SDK (Resto.Front.Api): only what the plug-in calls, written from its callers.
// The plug-in licence attribute and the code-annotation attributes the plug-in carries.
using System;

namespace Resto.Front.Api.Attributes
{
    /// <summary>The licence module a plug-in needs; checking it is the host's business.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public sealed class PluginLicenseModuleIdAttribute : Attribute
    {
        public PluginLicenseModuleIdAttribute(int moduleId)
        {
            ModuleId = moduleId;
        }

        public int ModuleId { get; }
    }
}

namespace Resto.Front.Api.Attributes.JetBrains
{
    // Annotations only; nothing reads them.
    [AttributeUsage(AttributeTargets.All)]
    public sealed class NotNullAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class UsedImplicitlyAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class PureAttribute : Attribute { }
}
