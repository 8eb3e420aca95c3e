using System.Data;
using Xunit;
using ZENRERO.Revit.DataAccess.Tools;

namespace ZENRERO.Revit.Tests
{
    public class BuildTests
    {
        [Fact]
        public void DatabaseFromScriptAnswers()
        {
            Assert.NotNull(TestEnvironment.App);
            DataTable t = EasyData.FillTable("SELECT * FROM ScanningOptions");
            Assert.Equal(1, t.Rows.Count);
        }
    }
}
