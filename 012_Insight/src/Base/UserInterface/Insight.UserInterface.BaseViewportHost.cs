/*
 * Hosts a BaseViewport inside EyeshotHost with no added behaviour.
 */
namespace Base.UserInterface
{
    class BaseViewportHost : Insight.UserInterface.EyeshotHost<BaseViewport>
    {
        public BaseViewportHost()
        {
        }
    }
}
