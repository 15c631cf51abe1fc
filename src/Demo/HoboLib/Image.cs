/*
 * Holds one image as either float or byte pixel data with its width, height and channel count;
 * each setter stores one array and clears the other.
 */
namespace Syvidor.Demo.HoboLib {
	public class Image {
		public int Width { get; private set; }
		public int Height { get; private set; }
		public int Channels { get; private set; }

		public float[] FloatData { get; private set; }
		public byte[] ByteData { get; private set; }

		public Image () {

		}

		/// <summary>
		/// The data array is stored as given, with no check that its length equals ww × hh × chn.
		/// </summary>
		public void SetFloats (int ww, int hh, int chn, float[] data) {
			this.Width = ww;
			this.Height = hh;
			this.Channels = chn;
			this.FloatData = data;
			this.ByteData = null;
		}

		public void SetBytes (int ww, int hh, int chn, byte[] data) {
			this.Width = ww;
			this.Height = hh;
			this.Channels = chn;
			this.FloatData = null;
			this.ByteData = data;
		}
	}
}
