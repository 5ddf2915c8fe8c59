using Xunit;

namespace UI.Tests
{
    public class SmokeTest
    {
        [Fact]
        public void Placeholder() { Assert.True(true); }
    }
}
