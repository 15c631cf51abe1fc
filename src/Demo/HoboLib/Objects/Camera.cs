/*
 * Holds lens settings for a scene node and builds its projection matrix lazily. Each setter that
 * affects the projection raises _matrixChanged, and reading ProjectionMatrix rebuilds the cached
 * matrix only while that flag is set. FocalLength is stored in the shared parameter array, so it
 * is copied along with the node's other parameters.
 */
using System;
using System.Threading.Tasks;

using Syvidor.Demo.HoboLib.Math;
using Syvidor.Demo.HoboLib.Gpu;

namespace Syvidor.Demo.HoboLib.Objects
{
    public class Camera : NullObject
    {
        private float _aspect;
        public ProjectionType Projection { get; set; }
        public float Aspect
        {
            get { return _aspect; }
            set
            {
                _aspect = value;
                _matrixChanged = true;
            }
        }
        public float FocalLength
        {
            get { return _parameters[(int)ObjectParameters.FocalLength]; }
            set
            {
                _parameters[(int)ObjectParameters.FocalLength] = value;
                _matrixChanged = true;
            }
        }
        public float SensorSize { get { return _sensorSize; } set { _sensorSize = value; _matrixChanged = true; } }
        public float ZNear { get { return _zNear; } set { _zNear = value; _matrixChanged = true; } }
        public float ZFar { get { return _zFar; } set { _zFar = value; _matrixChanged = true; } }
        public Mat4 ProjectionMatrix { get { UpdateProjectionMatrix(); return _projectionMatrix; } private set { _projectionMatrix = value; } }

        private bool _matrixChanged = true;
        private Mat4 _projectionMatrix;
        private float _sensorSize, _zNear, _zFar;

        public Camera(string name) : base(name)
        {
            // ZNear and ZFar are assigned through their setters, which keeps the flag raised.
            // SensorSize, FocalLength and Aspect start at 0 and are not set here.
            ZNear = 1.0f;
            ZFar = 2000.0f;
        }

        /// <summary>
        /// The field of view passed to Mat4.Perspective is 2·atan(SensorSize / 2 / FocalLength /
        /// Aspect) in degrees. For example, sensor 36, focal 50 and aspect 1 give atan(0.36) ≈
        /// 19.8°, so about 39.6°.
        /// </summary>
        private void UpdateProjectionMatrix()
        {
            if (_matrixChanged)
            {
                switch (Projection)
                {
                    case ProjectionType.Parallel:
                        // The throw happens before _matrixChanged is cleared, so every read of
                        // ProjectionMatrix throws while Projection is Parallel.
                        throw new InvalidOperationException("parallel camera not implemented");
                    case ProjectionType.Perspective:
                        _projectionMatrix = Mat4.Perspective(
                            (float)System.Math.Atan(SensorSize / 2 / FocalLength / Aspect) * 2f * 180f / (float)System.Math.PI,
                            Aspect, ZNear, ZFar);
                        break;
                }
                _matrixChanged = false;
            }
        }
    }
}
