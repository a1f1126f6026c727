using System;

namespace vc.cppcli.attributes.Include
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    internal class CppInlineNamespaceAttribute
        : Attribute
    {
        /// <summary>
        /// The target is discarded here; it persists only as the metadata constructor argument.
        /// </summary>
        public CppInlineNamespaceAttribute(string target) { }
    }
}
