using System;

namespace vc.cppcli.attributes.Converter
{
    // Remarks:
    //     Defines that a namespace shall be represented as inline namespace.
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    internal class CppInlineNamespaceAttribute
        : Attribute
    {
        /// <summary>
        /// No property exposes target; only the attribute's metadata constructor argument holds it.
        /// </summary>
        public CppInlineNamespaceAttribute(string target) { }
    }
}
