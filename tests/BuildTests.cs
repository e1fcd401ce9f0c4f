using Xunit;

namespace Dazzle.DeliveryServicesClient.Tests
{
    public class BuildTests
    {
        [Fact]
        public void WindowPlaceholderLoads()
        {
            Assert.NotNull(new System.Windows.Window());
        }
    }
}
