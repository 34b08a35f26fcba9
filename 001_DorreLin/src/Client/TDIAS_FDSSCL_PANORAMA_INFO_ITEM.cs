namespace DorreLin.Client
{
	//! Panorama Informations.
	public class TDIAS_FDSSCL_PANORAMA_INFO_ITEM
	{
		// horizontal startpoint, when panorama view is mounted at bottom.
		private float Range_H1 = 0;
		// horizontal endpoint, when panorama view is mounted at bottom.
		private float Range_H2 = 0;
		// vertical startpoint, when panorama view is mounted at bottom.
		private float Range_V1 = 0;
		// vertical endpoint, when panorama view is mounted at bottom.
		private float Range_V2 = 0;

		//! sets the item data.
		public void SetData(byte[] data, int offset)
		{
			// The item is seven 4-byte fields read in this order: image number, H1, H2, V1, V2,
			// horizontal pixels, vertical pixels. That is 28 bytes in the machine byte order used
			// by BitConverter.
			var index = offset;

			dwImageNo = System.BitConverter.ToUInt32(data, index);
			index += 4;

			Range_H1 = System.BitConverter.ToSingle(data, index);
			index += 4;

			Range_H2 = System.BitConverter.ToSingle(data, index);
			index += 4;

			Range_V1 = System.BitConverter.ToSingle(data, index);
			index += 4;

			Range_V2 = System.BitConverter.ToSingle(data, index);
			index += 4;

			Pixel_H = System.BitConverter.ToInt32(data, index);
			index += 4;

			Pixel_V = System.BitConverter.ToInt32(data, index);
			// The index ends at offset + 28, the size of one item.
			index += 4;
		}

		// image number
		private uint dwImageNo = 0;

		// horizontal resolution
		public int Pixel_H = 0;
		// vertical resolution
		public int Pixel_V = 0;
	}
}
