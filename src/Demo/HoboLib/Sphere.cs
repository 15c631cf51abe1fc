/*
 * Builds a unit-radius sphere as a flat triangle list when its resources are acquired. For each of
 * six bands the code takes the ring radius as the sine and the height as the cosine of the band's
 * polar angle, and walks twelve segments around the axis. The first band becomes a fan to the top
 * pole, the last a fan to the bottom pole, and the four middle bands emit two triangles per
 * segment. The positions go into vertex buffer 0 before the base class acquires its own resources.
 */
using System;
using System.Collections.Generic;

namespace Syvidor.Demo.HoboLib
{
    public class Sphere : Gpu.Geometry
    {
        public Sphere(string name) : base(name)
        {
        }

        protected override void AcquireResources()
        {
            var vertices = new List<float>();

            // Build the sphere from 6 horizontal sections with 12 segments each
            for (int section = 0; section < 6; section++)
            {
                // Ring radii at the band's upper and lower edges; section 1 gives 0.5 and about
                // 0.866.
                float y = (float)System.Math.Sin((section * System.Math.PI) / 6.0f);
                float y2 = (float)System.Math.Sin(((section + 1) * System.Math.PI) / 6.0f);

                // Heights at the same edges, from 1 at the top pole down to -1; section 1 gives
                // about 0.866 and 0.5.
                float distFromMid = (float)System.Math.Cos((section * System.Math.PI) / 6.0f);
                float distFromMid2 = (float)System.Math.Cos(((section + 1) * System.Math.PI) / 6.0f);

                // Only section 0 has a zero upper radius, so it is the top cap; the 0.001
                // tolerance lets the lower-cap test catch section 5, whose lower radius sin π
                // comes out as a tiny nonzero double.
                if (y < 0.001)      //upper
                {
                    for (int i = 0; i < 12; i++)
                    {
                        // Segment i sits at i times 30 degrees; at i = 11 the i + 1 angle reaches
                        // 360 degrees and closes the ring.
                        float x = (float)System.Math.Sin((i * 2 * System.Math.PI) / 12.0f) * y2;
                        float z = (float)System.Math.Cos((i * 2 * System.Math.PI) / 12.0f) * y2;

                        float x2 = (float)System.Math.Sin(((i + 1) * 2 * System.Math.PI) / 12.0f) * y2;
                        float z2 = (float)System.Math.Cos(((i + 1) * 2 * System.Math.PI) / 12.0f) * y2;

                        // One triangle per segment: ring point, pole at height 1, next ring point.
                        vertices.Add(x); vertices.Add(distFromMid2); vertices.Add(z);
                        vertices.Add(0.0f); vertices.Add(distFromMid); vertices.Add(0.0f);
                        vertices.Add(x2); vertices.Add(distFromMid2); vertices.Add(z2);
                    }
                }
                else if (y2 < 0.001)     //lower
                {
                    for (int i = 0; i < 12; i++)
                    {
                        float x = (float)System.Math.Sin((i * 2 * System.Math.PI) / 12.0f) * y;
                        float z = (float)System.Math.Cos((i * 2 * System.Math.PI) / 12.0f) * y;

                        float x2 = (float)System.Math.Sin(((i + 1) * 2 * System.Math.PI) / 12.0f) * y;
                        float z2 = (float)System.Math.Cos(((i + 1) * 2 * System.Math.PI) / 12.0f) * y;

                        // Bottom cap: pole at height -1 first, then two points on the band's upper
                        // ring.
                        vertices.Add(0.0f); vertices.Add(distFromMid2); vertices.Add(0.0f);
                        vertices.Add(x); vertices.Add(distFromMid); vertices.Add(z);
                        vertices.Add(x2); vertices.Add(distFromMid); vertices.Add(z2);
                    }
                }
                else
                {
                    for (int i = 0; i < 12; i++)
                    {
                        float x = (float)System.Math.Sin((i * 2 * System.Math.PI) / 12.0f) * y;
                        float z = (float)System.Math.Cos((i * 2 * System.Math.PI) / 12.0f) * y;

                        float x2 = (float)System.Math.Sin(((i + 1) * 2 * System.Math.PI) / 12.0f) * y;
                        float z2 = (float)System.Math.Cos(((i + 1) * 2 * System.Math.PI) / 12.0f) * y;

                        float x3 = (float)System.Math.Sin((i * 2 * System.Math.PI) / 12.0f) * y2;
                        float z3 = (float)System.Math.Cos((i * 2 * System.Math.PI) / 12.0f) * y2;

                        float x4 = (float)System.Math.Sin(((i + 1) * 2 * System.Math.PI) / 12.0f) * y2;
                        float z4 = (float)System.Math.Cos(((i + 1) * 2 * System.Math.PI) / 12.0f) * y2;

                        // Two triangles per segment between the lower ring (radius y2) and the
                        // upper ring (radius y): lower i, upper i, upper i+1, then lower i, upper
                        // i+1, lower i+1.
                        vertices.Add(x3); vertices.Add(distFromMid2); vertices.Add(z3);
                        vertices.Add(x); vertices.Add(distFromMid); vertices.Add(z);
                        vertices.Add(x2); vertices.Add(distFromMid); vertices.Add(z2);

                        vertices.Add(x3); vertices.Add(distFromMid2); vertices.Add(z3);
                        vertices.Add(x2); vertices.Add(distFromMid); vertices.Add(z2);
                        vertices.Add(x4); vertices.Add(distFromMid2); vertices.Add(z4);
                    }
                }
            }
            // 12 + 4 × 24 + 12 = 120 triangles, so 360 positions or 1080 floats, with no normals
            // or texture coordinates.
            float[] vertexArray = vertices.ToArray();

            var vertexBuffer = new Gpu.DataBuffer(Name + " vertices", OpenGL.VertexBufferObject.ArrayBuffer, 3, vertexArray);
            AddVertexBuffer(0, vertexBuffer);

            // Called last, once buffer 0 is in place.
            base.AcquireResources();
        }
    }
}
