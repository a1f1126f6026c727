using System.Linq;
using Xunit;

[assembly: vc.cppcli.attributes.Converter.CppInlineNamespace("conv::v1")]
[assembly: vc.cppcli.attributes.Converter.CppInlineNamespace("conv::v2")]
[assembly: vc.cppcli.attributes.ConverterShadow.CppInlineNamespace("shadow::v1")]
[assembly: vc.cppcli.attributes.Include.CppInlineNamespace("inc::v1")]
[assembly: vc.cppcli.attributes.IncludeShadow.CppInlineNamespace("incshadow::v1")]

namespace Security.Tests
{
    public class CppInlineNamespaceAttributeTests
    {
        [Fact]
        public void TargetsOfAllFourNamespacesAreReadBackFromMetadata()
        {
            var targets = typeof(CppInlineNamespaceAttributeTests).Assembly.GetCustomAttributesData()
                .Where(a => a.AttributeType.Name == "CppInlineNamespaceAttribute")
                .Select(a => a.AttributeType.Namespace.Split('.').Last() + "=" + a.ConstructorArguments[0].Value)
                .OrderBy(t => t)
                .ToArray();

            Assert.Equal(new[] { "Converter=conv::v1", "Converter=conv::v2", "ConverterShadow=shadow::v1", "Include=inc::v1", "IncludeShadow=incshadow::v1" }, targets);
        }
    }
}
