using System;

namespace DorreLin.Client
{
	//! position in tour as pan angle.
	public class TTourPosFromPan
	{
		// image position
		public Tuple<int, int> p_image = new Tuple<int, int>(0, 0);
		//  Sector index
		public int i_sect = -1;
	}
}
