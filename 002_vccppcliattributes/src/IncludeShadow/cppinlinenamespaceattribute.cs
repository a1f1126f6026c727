using System;

namespace vc.cppcli.attributes.IncludeShadow
{
    /// <summary>
    /// Multiple uses are allowed so the assembly can mark several inline namespaces.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    internal class CppInlineNamespaceAttribute
        : Attribute
    {
        public CppInlineNamespaceAttribute(string target) { }
    }
}
