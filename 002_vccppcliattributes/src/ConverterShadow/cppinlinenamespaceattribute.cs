using System;

namespace vc.cppcli.attributes.ConverterShadow
{
    /// <summary>
    /// Limited to assemblies, so the marker cannot be placed on types or members.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    internal class CppInlineNamespaceAttribute
        : Attribute
    {
        public CppInlineNamespaceAttribute(string target) { }
    }
}
