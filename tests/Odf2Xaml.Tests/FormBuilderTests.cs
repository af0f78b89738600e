/*
 * Checks that FormBuilder.ConcatenateMonikers joins two monikers with a single colon, whether or
 * not either side already has one at the join, and that a null on one side leaves the other side
 * as it is.
 */
using Odf2Xaml;
using Xunit;

namespace Odf2Xaml.Tests
{
    public class FormBuilderTests
    {
        [Fact]
        public void MonikersJoinWithOneColon()
        {
            Assert.Equal("a:b:Value.0", FormBuilder.ConcatenateMonikers("a:b", "Value.0"));
            Assert.Equal("UserAssay.500:PageNumber.0", FormBuilder.ConcatenateMonikers("UserAssay.500:", ":PageNumber.0"));
            // A null first part gives the second part back with its own leading colon kept.
            Assert.Equal(":Value.0", FormBuilder.ConcatenateMonikers(null, ":Value.0"));
            Assert.Equal("a:b", FormBuilder.ConcatenateMonikers("a:b", null));
        }
    }
}
