using Xunit;
using ZENRERO.Pipeline.SharedLib;

namespace ZENRERO.Revit.Tests
{
    public class BuildTests
    {
        [Fact]
        public void SharedLibLoads()
        {
            Assert.NotNull(new SharedHouse());
        }
    }
}
