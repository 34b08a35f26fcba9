using System;

namespace DorreLin.Client
{
	// \file
	//! FDSSCL Application Interfaces.
	public class TDIAS_FDSSCL_APP_INTERFACES
	{
		//! getting object byte[] data.
		//! \param data byte stream.
		//! \param offset begin of data.
		public void SetData(Byte[] data, int offset)
		{
			// Offset to structure.
			int lIndex = offset + 720;
			// The enable flags sit 720 bytes past offset, one byte per line for 36 lines, so data
			// must hold at least offset + 756 bytes.
			System.Buffer.BlockCopy(data, lIndex, bIsEnabled, 0, 36);
		}
		//! count enabled lines.
		public int GetNumLines()
		{
			int iRet = 0; // retour

			for (int n = 0; n < MAX_LINES; n++)
			{
				// Any nonzero byte counts as enabled, not only 1.
				if (bIsEnabled[n] != 0) iRet++;
			}

			return iRet;
		}
		//! get enabled status
		//! \param lineIndex linenumber.
		public bool GetIsEnabled(int lineIndex)
		{
			// lineIndex must be 0 to MAX_LINES - 1, otherwise IndexOutOfRangeException.
			return bIsEnabled[lineIndex] != 0;
		}

		internal const int MAX_LINES = 36;	// max. number of lines

		private Byte[] bIsEnabled = new Byte[MAX_LINES];
	}
}
