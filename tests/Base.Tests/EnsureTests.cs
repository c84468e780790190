using System;
using TordeRia;
using Xunit;

namespace Base.Tests
{
    /// <summary>
    /// These checks use Assert.Throws, which matches the exact exception type, so a derived
    /// exception in place of the expected one fails the test.
    /// </summary>
    public class EnsureTests
    {
        [Fact]
        public void ArgumentNotNullNamesTheMissingArgument()
        {
            var e = Assert.Throws<ArgumentNullException>(() => Ensure.ArgumentNotNull(null, "logger"));
            Assert.Equal("logger", e.ParamName);
        }

        [Fact]
        public void ArgumentNotNullOrEmptyStringRejectsAnEmptyString()
        {
            Assert.Throws<ArgumentNullException>(() => Ensure.ArgumentNotNullOrEmptyString(null, "surveyId"));
            // An empty string throws ArgumentException, not the ArgumentNullException used for
            // null, and still names the argument.
            var e = Assert.Throws<ArgumentException>(() => Ensure.ArgumentNotNullOrEmptyString(string.Empty, "surveyId"));
            Assert.Equal("surveyId", e.ParamName);
        }

        [Fact]
        public void ParameterTypeIsSupportedAcceptsDerivedTypesOnly()
        {
            // The first type must derive from the second: ArgumentNullException derives from
            // ArgumentException, string does not.
            Ensure.ParameterTypeIsSupported(typeof(ArgumentNullException), typeof(ArgumentException));
            Assert.Throws<NotSupportedException>(() => Ensure.ParameterTypeIsSupported(typeof(string), typeof(ArgumentException)));
        }
    }
}
