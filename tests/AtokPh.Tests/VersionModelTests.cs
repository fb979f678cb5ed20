using System.Reflection;
using Xunit;

namespace AtokPh.Tests
{
    public class VersionModelTests
    {
        [Fact]
        public void GivesTheBuildsVersionData()
        {
            var assembly = typeof(VersionModel).Assembly;
            var model = new VersionModel();

            Assert.Equal(assembly.GetCustomAttribute<AssemblyTitleAttribute>().Title, model.ToolName);
            // A fixed literal, so this must change whenever the build's version changes.
            Assert.Equal("Ver.1.0.0", model.Version);
            Assert.Equal(assembly.GetCustomAttribute<AssemblyCopyrightAttribute>().Copyright, model.Copyright);
        }
    }
}
