/*
 * A scene node that pairs a Mesh with a Material. Acquiring it acquires the mesh and copies
 * Mesh.HasWeights into the parameter array, or stores false when there is no mesh. Disposing it
 * disposes the mesh but not the material.
 */
using Syvidor.Demo.HoboLib.Gpu;

namespace Syvidor.Demo.HoboLib.Objects
{
    public class PolygonObject : NullObject
    {
        public Geometry Mesh { get; set; }
        public Material Material { get; set; }
        public bool HasWeights { get { return GetParameter(ObjectParameters.HasWeights) != 0; } set { SetParameter(ObjectParameters.HasWeights, value ? 1.0f : 0.0f); } }

        public PolygonObject(string name) : base(name)
        {
        }
        protected override void AcquireResources()
        {
            base.AcquireResources();
            Mesh?.Acquire();
            if (Mesh != null)
            {
                HasWeights = Mesh.HasWeights;
                return;
            }
            HasWeights = false;
        }

        protected override void DisposeResources()
        {
            base.DisposeResources();
            Mesh?.Dispose();
        }
    }
}
