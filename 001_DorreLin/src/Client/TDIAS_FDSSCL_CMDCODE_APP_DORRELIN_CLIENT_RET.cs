using System.Text;

namespace DorreLin.Client
{
	//! Init app.
	public class TDIAS_FDSSCL_CMDCODE_APP_DORRELIN_CLIENT_RET
	{
		private byte[] szServerName = new byte[32];
		private byte bLevel = 0;

		//! getting structure byte[] data.
		//! \param data byte[] pointer to struct.
		public void SetData(byte[] data, int offset)
		{
			int index = offset;

			// A 32-byte name is followed by one level byte, so data needs at least offset + 33
			// bytes.
			System.Buffer.BlockCopy(data, index, szServerName, 0, 32);
			index += 32;
			bLevel = data[index];
		}

		public string GetServerName()
		{
			// NULs are removed from both ends only. Bytes after an embedded NUL stay in the
			// result.
			return System.Text.Encoding.UTF8.GetString(szServerName, 0, szServerName.Length).Trim('\0');
		}
		public byte GetUserLevel()
		{
			return bLevel;
		}
	}
}
