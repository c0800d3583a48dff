using devDept.Eyeshot;

namespace Detect3D.UserInterface
{
    /// <summary>
    /// Viewport of the flame detector model viewer: the field-of-view mesh and the detector model
    /// each on a layer of their own, so the model can be hidden while the field of view stays.
    /// </summary>
    public class SingleViewportWithTitle : SingleViewportLayout
    {
        internal Layer FOVMeshLayer { get; }
        internal Layer DetectorModelLayer { get; }

        public SingleViewportWithTitle()
        {
            FOVMeshLayer = new Layer("Field of View");
            DetectorModelLayer = new Layer("Detector Model");
            Layers.Add(FOVMeshLayer);
            Layers.Add(DetectorModelLayer);
        }
    }
}
