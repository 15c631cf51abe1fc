using System;
using System.Collections.Generic;

namespace Syvidor.Demo.HoboLib
{
    /// <summary>
    /// Unit cone as a non-indexed triangle list: apex at the origin, opening along -y to a base of
    /// radius 1 at y = -1, with 12 segments. 12 side and 12 base triangles, so 216 floats. Wound
    /// like Sphere, counter-clockwise as seen from inside.
    /// </summary>
    public class Cone : Gpu.Geometry
    {
        public Cone(string name) : base(name)
        {
        }

        protected override void AcquireResources()
        {
            var vertices = new List<float>();

            for (int i = 0; i < 12; i++)
            {
                float x = (float)System.Math.Sin((i * 2 * System.Math.PI) / 12.0f);
                float z = (float)System.Math.Cos((i * 2 * System.Math.PI) / 12.0f);

                // At i = 11 the angle reaches 2*PI, which closes the ring onto the first segment.
                float x2 = (float)System.Math.Sin(((i + 1) * 2 * System.Math.PI) / 12.0f);
                float z2 = (float)System.Math.Cos(((i + 1) * 2 * System.Math.PI) / 12.0f);

                // side: from the apex down to the base ring
                vertices.Add(x); vertices.Add(-1.0f); vertices.Add(z);
                vertices.Add(0.0f); vertices.Add(0.0f); vertices.Add(0.0f);
                vertices.Add(x2); vertices.Add(-1.0f); vertices.Add(z2);

                // base: a fan around the centre of the base
                vertices.Add(0.0f); vertices.Add(-1.0f); vertices.Add(0.0f);
                vertices.Add(x); vertices.Add(-1.0f); vertices.Add(z);
                vertices.Add(x2); vertices.Add(-1.0f); vertices.Add(z2);
            }
            float[] vertexArray = vertices.ToArray();

            // Three floats per vertex. The buffer is added before base.AcquireResources runs.
            var vertexBuffer = new Gpu.DataBuffer(Name + " vertices", OpenGL.VertexBufferObject.ArrayBuffer, 3, vertexArray);
            AddVertexBuffer(0, vertexBuffer);

            base.AcquireResources();
        }
    }
}
