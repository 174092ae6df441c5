using Xunit;
using ZZBaseCSharp;

namespace Tests
{
    public class DongleTests
    {
        [Fact]
        public void GetIdentifierIsStable()
        {
            string id = new ZZDongle().GetIdentifier();
            Assert.DoesNotContain("Error", id);
            Assert.Equal(id, new ZZDongle().GetIdentifier());
        }
    }
}
