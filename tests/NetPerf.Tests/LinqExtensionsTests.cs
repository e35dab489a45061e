/*
 * Checks the lambda-based ContainsDuplicates and Distinct extensions: equality comes only from the
 * lambda, and Distinct keeps the first of each match, so "a" is dropped after "A".
 */
using System.Linq;
using Xunit;

namespace NetPerf.Tests
{
    public class LinqExtensionsTests
    {
        [Fact]
        public void DuplicatesAndDistinctFollowTheLambda()
        {
            var item = new object();

            Assert.False(new[] { 1, 2 }.ContainsDuplicates((a, b) => a == b));
            Assert.True(new[] { item, item }.ContainsDuplicates((a, b) => a == b));
            Assert.Equal(new[] { "A", "b" }, new[] { "A", "a", "b" }.Distinct((a, b) => a.ToLower() == b.ToLower()));
        }
    }
}
