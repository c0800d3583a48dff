// Registering Open Design Naive Services
using Teigha.Core;
using Teigha.TD;
using Teigha.TG;

namespace Insight.Geometry
{
    /// <summary>
    /// Native system services handed to odInitialize in TeighaServices.
    /// </summary>
    internal class Services : RxSystemServicesImpl
    {
        public Services()
            : base()
        {
            // Activation runs in the constructor, before the instance reaches odInitialize.
            Teigha.Core.Globals.odActivate("<ACTIVATION_USER_INFO>", "<ACTIVATION_USER_SIGNATURE>");
        }

    }//Services level
}
