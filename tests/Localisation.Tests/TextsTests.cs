/*
 * Finds by reflection each type in the localisation namespace that has a ResourceManager property,
 * then fails on any public static string property of those types that reads null or empty, naming
 * the type and property.
 */
using System.Linq;
using System.Reflection;
using eBalanceKitResources.Localisation;
using Xunit;

namespace Localisation.Tests
{
    public class TextsTests
    {
        [Fact]
        public void EveryTextOfEveryClassLoadsAndIsNotEmpty()
        {
            var classes = typeof(ResourcesPdfExport).Assembly.GetTypes()
                .Where(t => t.Namespace == "eBalanceKitResources.Localisation" && t.GetProperty("ResourceManager") != null).ToList();
            // Adding or removing a resource class changes this count.
            Assert.Equal(8, classes.Count);
            foreach (var type in classes)
                foreach (var property in type.GetProperties(BindingFlags.Public | BindingFlags.Static).Where(p => p.PropertyType == typeof(string)))
                    Assert.False(string.IsNullOrEmpty((string)property.GetValue(null)), type.Name + "." + property.Name);
        }
    }
}
