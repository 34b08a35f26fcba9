/*
 * Packs the app name, client ID, Firebase token and iOS flag given to the constructor into one
 * fixed-size byte message, which GetData builds on each call.
 */
using System;
using System.Text;

namespace DorreLin.Client
{
	//! Init app.
	public class TDIAS_FDSSCL_CMDCODE_APP_DORRELIN_CLIENT
	{
		//! constructor.
		public TDIAS_FDSSCL_CMDCODE_APP_DORRELIN_CLIENT(String appName, int clientID, String firebaseToken, bool isIOS)
		{
			AppName = appName;
			ClientID = clientID;
			FireBaseToken = firebaseToken;
			IsIOS = isIOS;
		}

		// Appname.
		private String AppName;
		// Client-ID.
		private int ClientID;
		// FireBase-ID.
		private String FireBaseToken;
		// IsIOS-ID.
		private bool IsIOS;

		//! getting structure byte[] data.
		//! \param data byte[] pointer to struct.
		public bool GetData(out byte[] data)
		{
			int sizeBool = sizeof(Boolean);
			// Slots are 32 bytes for the name, 4 for the ID, 256 for the token and 1 for the flag,
			// plus 3 trailing zero bytes: 296 in total.
			int lSize = 32 + sizeof(Int32) + 256 + sizeBool + 3;

			data = new byte[lSize];

			int index = 0;

			// convert strings
			var appNameByteArrayUTF8 = System.Text.Encoding.UTF8.GetBytes(AppName);
			var fireBaseUtf8 = System.Text.Encoding.UTF8.GetBytes(FireBaseToken);
			// A name longer than 32 UTF-8 bytes makes GetData return false, with data already
			// allocated.
			if (appNameByteArrayUTF8.Length > 32) return false;
			// set data
			Buffer.BlockCopy(appNameByteArrayUTF8, 0, data, index, (int)appNameByteArrayUTF8.Length);
			// The index moves by the whole slot width, so a name like "Lin" fills bytes 0–2 and
			// bytes 3–31 stay zero.
			index += 32;
			ClientID.CopyToByteArray(data, index);
			index += 4;
			Buffer.BlockCopy(fireBaseUtf8, 0, data, index, (int)fireBaseUtf8.Length);
			index += 256;
			// BitConverter writes true as 1 and false as 0, at byte 292.
			System.Buffer.BlockCopy(BitConverter.GetBytes(IsIOS), 0, data, index, sizeBool);
			index += 1;

			return true;
		}
	}
}
