using System.Reflection;
using System.Runtime.Serialization;
using Insight.CFD;
using Xunit;

namespace Insight.Tests
{
    /// <summary>
    /// The face value of the UMIST convection scheme (the default scheme) between two nodes.
    /// </summary>
    public class ConvectionSchemeTests
    {
        [Fact]
        public void UmistOnLinearField_GivesMidpointValue()
        {
            var equation = FormatterServices.GetUninitializedObject(typeof(TransportEquation));
            var faceValue = typeof(TransportEquation).GetMethod("CalcHighOrderFaceValue", BindingFlags.NonPublic | BindingFlags.Instance);

            // Values 0, 1, 2 at the upwind-upwind, upwind and downwind nodes: gradient ratio 1.
            var value = (float)faceValue.Invoke(equation, new object[] { 0f, 1f, 2f, ConvectionScheme.UMIST });

            Assert.Equal(1.5f, value, 5);
        }
    }
}
