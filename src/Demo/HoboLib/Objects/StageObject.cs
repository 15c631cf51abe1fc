namespace Syvidor.Demo.HoboLib.Objects
{
    /// <summary>
    /// Picks the active camera and sky by object index. The ids live in the parameter slots Camera
    /// and Sky, so takes can animate them; -1 means not set.
    /// </summary>
    public class StageObject : NullObject
    {
        public int CameraId { get { return (int)GetParameter(ObjectParameters.Camera); } set { SetParameter(ObjectParameters.Camera, value); } }
        public int SkyId { get { return (int)GetParameter(ObjectParameters.Sky); } set { SetParameter(ObjectParameters.Sky, value); } }

        public StageObject(string name) : base(name)
        {
            CameraId = -1;
            SkyId = -1;
        }
    }
}
