using System;
using Xamarin.Forms;

namespace DorreLin.Client
{
	//! Line status information.
	public class TDIAS_FDSSCL_LINE_STATUS
	{
		/// <summary>
		/// Every flag and alarm starts as OK, so a status that has never received SetData reports
		/// no alarm and no error.
		/// </summary>
		private byte bSystemAlarm = (byte)AlarmState.NoAlarm;
		// application is available
		public bool bAppSteuerung_OK = true;
		public bool bAppBedienpult_OK = true;
		public bool bAppUSV_OK = true;
		public bool bAppFFSystem_OK = true;
		public bool bAppHDD_OK = true;
		public bool bAppStatus_OK = true;
		private Byte[] bAppReserve_OK = new Byte[6];
		// line is available
		public bool bLineInit_OK = true;
		public bool bLineCamMode_OK = true;
		public bool bLineDetTemp_OK = true;
		public bool bLineCamTemp_OK = true;
		public bool bLineCamConnect_OK = true;
		public bool bLineSNK_OK = true;
		public bool bLineUV_Air_OK = true;
		public bool bLineUV_State_OK = true;
		public bool bLineUV_Temp_OK = true;
		public bool bLineAblauf_OK = true;
		// calculated sum error
		private bool bLineStatus_OK = true;
		// Line reference travel is active;
		private bool bLineSNK_RefFahrtActive = false;
		// remaining seconds state round high
		private byte bRemainingSecStateHi = 0;
		// remaining seconds state round low
		private byte bRemainingSecStateLo = 0;
		// self repeat in manu w inaktiv
		private bool bCanRepeatManuResetTime = false;
		// mode is locked by this client or other client
		private byte bModeFromThisClient = 0;
		// aggregated alarm caused by 'Max', 'SpotTemp' and 'Trend' and Twatch
		private byte bLineSumAlarm = (byte)AlarmState.NoAlarm;
		private byte[] bLineReserve = new Byte[1];
		public bool bVisualCamera_OK = true;
		// external status string for displaying in view
		private Byte[] szStatusFmtStr = new Byte[60];
		// status string ID
		private UInt32 uStatusFmtID = 0;
		// actual image number of line
		private uint dwLiveImageNo = 0;
		// scale minimum
		private float fScalMin = 0;
		// scale maximum
		private float fScalMax = 0;
		// operation mode take values from 'eMode'
		private byte bLineMode = (byte)Mode.AUTO_MODE;
		// actual sectoor index
		public byte bActSectIdx = 0;
		// maximum alarm
		private byte bMaxAlarm = (byte)AlarmState.NoAlarm;
		// maximum temperature value
		private float fActMax = 0;
		// alarm in trend
		private byte bTrendAlarm = (byte)AlarmState.NoAlarm;
		// actual trend value
		private float fActTrend = 0;
		// spot alarm status take values from 'eAlarmKassenK'
		private byte bSpotAlarm = (byte)AlarmState.NoAlarm;
		// local spot temperature 1 take values from 'eLocalSpotTemp' insted of remote setting in PASW_FDS1
		private byte bSpotC1 = (byte)LocalSpotTemp.Remote;
		// local spot temperature 2 take values from 'eLocalSpotTemp' insted of remote setting in PASW_FDS1
		private byte bSpotC2 = (byte)LocalSpotTemp.Remote;
		// temperature in °C when 'Max'-Alarm was detected
		private float fPruefMaxAlarm_Cause = 0;
		// temperature in °C when 'Trend'-Alarm was detected
		private float fPruefTrendAlarm_Cause = 0;
		// swiveling sensor head position as parameter ID
		private byte bSNKPos = 0;
		// swiveling sensor head absolute pan position in bit
		private UInt16 wSNKPanBit = 0;
		// swiveling sensor head absolute tilt position in bit
		private UInt16 wSNKTiltBit = 0;
		// swiveling sensor head absolute pan position in degrees
		private float fSNKPanGrad = 0;
		// swiveling sensor head absolute tilt position in degrees
		private float fSNKTiltGrad = 0;
		// swiveling sensor head command; values from eSchenkel
		private byte bSNKCmd = 0;
		// swiveling sensor head speed;
		private byte bSNKSelSpeed = 0;
		// automatic template activ
		private byte bAutoTemplate = (byte)Usage.Off;
		// template number
		private byte bTemplateNo;
		// time of last timechanged schedule list
		private uint dwTimeScheduleChanged = 0;
		// B. liefert Kesselwanddicke in Z. GetCo2TempTau
		private float fActTau = 0;
		// B. liefert Kesselwanddicke in Z. GetCo2CtempUmg
		private float fActTU = 0;
		// activ flag
		private byte bBBactiv = (byte)BBState.Off;
		// return if manu mode is locked by this client
		public bool GetManuModeFromThisClient() { if (bModeFromThisClient == 1) return true; return false; }

		//! get the agregated line alarm.
		public AlarmState GetAlarmStateSumLine()
		{
			return (AlarmState)bLineSumAlarm;
		}

		//! get the agregated sector alarm.
		public AlarmState GetAlarmStateSumSector()
		{
            // The result is the numerically largest of the three alarm bytes, so its ranking
            // follows the numeric order of the AlarmState values.
            return (AlarmState)Math.Max(Math.Max(bMaxAlarm, bTrendAlarm), bSpotAlarm);
		}

		//! get the agregated system alarm.
		public AlarmState GetAlarmStateSumSystem()
		{
			return (AlarmState)bSystemAlarm;
		}

		//! get the agregated system error.
		public ErrorState GetErrorStateSumSystem()
		{
			// Only the application sum flag is used; the individual application flags do not
			// affect this result.
			if (bAppStatus_OK) return ErrorState.OK;
			return ErrorState.Error;
		}

		//! get the agregated cam error.
		public ErrorState GetErrorStateSumCam()
		{
			if (GetErrorStateSumCamBool()) return ErrorState.OK;
			else return ErrorState.Error;
		}
		//! get the agregated cam error as boolean.
		public bool GetErrorStateSumCamBool()
		{
			// The camera sum needs init, mode, connection, detector temperature and camera
			// temperature all OK. Swivel head, UV, sequence and visual camera flags are not
			// included.
			return
				bLineInit_OK && bLineCamMode_OK && bLineCamConnect_OK && bLineDetTemp_OK && bLineCamTemp_OK;
		}

		//! get the agregated line error.
		public ErrorState GetErrorStateSumLine()
		{
			// combined error
			if (bLineStatus_OK) return ErrorState.OK;
			return ErrorState.Error;
		}
		//! get the agregated line error as boolean.
		public bool GetErrorStateSumLineBool()
		{
			// combined error
			return bLineStatus_OK;
		}
		//! get the agregated swiveling head error.
		public ErrorState GetErrorStateSNK()
		{
			// A swivel head error is reported from this flag alone, also on lines that have no
			// swivel head.
			if (bLineSNK_OK) return ErrorState.OK;
			return ErrorState.Error;
		}

		//! get the swiveling head position as string.
		public string GetSNKPositionString()
		{
			// One decimal with the current culture's separator, e.g. pan 12.345 and tilt -3 give
			// "12.3°/-3.0°".
			return string.Format("{0:F1}°/{1:F1}°", fSNKPanGrad, fSNKTiltGrad);
		}

		//! get the tour position as string.
		public string GetTourPositionString()
		{
			// The index is shown one-based. The sum is computed in int, so index 255 shows "256".
			return (bActSectIdx + 1).ToString();
		}

		//! get the operation mode.
		public Mode GetOperationMode()
		{
			// The byte is cast unchecked, so an unknown value yields a Mode outside the named
			// members.
			return (Mode)bLineMode;
		}

		//! get the scale minimum.
		public float GetScaleMin()
		{
			return fScalMin;
		}

		//! get the scale maximum.
		public float GetScaleMax()
		{
			return fScalMax;
		}

		//! get the status string.
		public string GetStatusStr()
		{
			// Trailing NULs of the raw buffer are stripped before the lookup text is appended.
			// This needs Application.Current to be an App with AppData already set.
			string newString = System.Text.Encoding.UTF8.GetString(szStatusFmtStr, 0, szStatusFmtStr.Length).TrimEnd('\0') +
				((App)Application.Current).AppData.StatusStringLookup.GetStatusString((int)uStatusFmtID);
			// The remaining time is appended only in manual mode.
			if (bLineMode == (byte)Mode.MANU_MODE_INT) newString += GetRemainingManuTimeStr();
			return newString;
		}

		public string GetRemainingManuTimeStr()
		{
			// The server sends the remaining seconds inverted, high byte first. For example, Hi
			// 0xFF and Lo 0x83 give 0xFF83, which inverts to 124 s and shows " [2:04]".
			UInt16 una = (UInt16)((bRemainingSecStateHi << 8) | bRemainingSecStateLo);
			// negate ~
			una = (UInt16)~una;
			// A raw 0x0000 inverts to 0xFFFF and yields an empty string. A raw 0xFFFF yields "
			// [0:00]".
			if (una != 0xFFFF)
			{
				// minutes and seconds
				int minutes = una / 60;
				int seconds = una % 60;
				return " [" + minutes + ":" + string.Format("{0:D2}", seconds) + "]";
			}
			return "";
		}

		//! getting object byte[] data.
		//! \param data byte stream.
		//! \param offset begin of data.
		public void SetData(Byte[] data, int offset)
		{
			// Every index step, padding included, fixes the offsets of all later fields. The whole
			// record spans offset + 200 bytes.
			var index = offset;

			// Anwendung:
			bAppSteuerung_OK = System.BitConverter.ToBoolean(data, index); index++;	// Anwendung Steuerung ist verfuegbar
			bAppBedienpult_OK = System.BitConverter.ToBoolean(data, index); index++;	// Anwendung Bedienpult ist verfuegbar
			bAppUSV_OK = System.BitConverter.ToBoolean(data, index); index++;		// Anwendung USV ist verfuegbar
			bAppFFSystem_OK = System.BitConverter.ToBoolean(data, index); index++;	// Anwendung Flammen-FAIL-SAFE System ist verfuegbar
			bAppHDD_OK = System.BitConverter.ToBoolean(data, index); index++;		// Fetter Alarm !!! Harddisk ?! ausgetauscht oder formatiert
			bAppStatus_OK = System.BitConverter.ToBoolean(data, index); index++;		//Sammelfehler der Programmanwendung
			// This skips the 6 application reserve bytes, so the system alarm is at + 12 and the
			// line flags start at + 13.
			index += 6;
			bSystemAlarm = data[index]; index++; // Systemalarm/FAIL-SAFE-SYSTEM ist in Alarm

			// Linie:
			bLineInit_OK = System.BitConverter.ToBoolean(data, index); index++;			// IR-Kamera ist initialisiert
			bLineCamMode_OK = System.BitConverter.ToBoolean(data, index); index++;		// IR-Kamera ist verfuegbar
			bLineDetTemp_OK = System.BitConverter.ToBoolean(data, index); index++;		// Detektortemperatur der IR-Kamera im Messbereich
			bLineCamTemp_OK = System.BitConverter.ToBoolean(data, index); index++;		// Kamera-Innentemperatur ist verfuegbar/unter Grenze
			bLineCamConnect_OK = System.BitConverter.ToBoolean(data, index); index++;	// Kamera ist verbunden
			bLineSNK_OK = System.BitConverter.ToBoolean(data, index); index++;			// Kamera-Schwenkkopf ist verfuegbar/keine Störung
			bLineUV_Air_OK = System.BitConverter.ToBoolean(data, index); index++;		// UV-Luft ordnungsgemaess
			bLineUV_State_OK = System.BitConverter.ToBoolean(data, index); index++;	// UV-Liniendauerbetrieb ordnungsgemaess
			bLineUV_Temp_OK = System.BitConverter.ToBoolean(data, index); index++;		// UV-Temperatur ordnungsgemaess
			bLineAblauf_OK = System.BitConverter.ToBoolean(data, index); index++;		// Ablaufonitoring ordnungsgemaess
			bLineSNK_RefFahrtActive = System.BitConverter.ToBoolean(data, index); index++;// Linie Referenzfahrt ist aktive
			bLineStatus_OK = System.BitConverter.ToBoolean(data, index); index++;		// Sammelstoerung des Widerstandsthermometers
			bRemainingSecStateHi = data[index]; index++;		// remaining seconds state round
			bRemainingSecStateLo = data[index]; index++;		// remaining seconds state round
			bCanRepeatManuResetTime = System.BitConverter.ToBoolean(data, index); index++;// self repeat in manu w inaktiv
			// This pad at + 28 puts the mode lock at + 29, the sum alarm at + 30 and the visual
			// camera flag at + 31.
			index++;			// for alignment only
			bModeFromThisClient = data[index]; index++;		// mode is locked by this client or other client
			bLineSumAlarm = data[index]; index++;			// aggregated alarm caused by 'Max', 'SpotTemp' and 'Trend' and Twatch

			bVisualCamera_OK = System.BitConverter.ToBoolean(data, index); index++;			// visuelle Kamera ist verfuegbar/keine Störung


			// The status text occupies + 32 to + 91, so the format ID is at + 92 and the 4-byte
			// values stay on 4-byte boundaries.
			System.Buffer.BlockCopy(data, index, szStatusFmtStr, 0, 60); index += 60; // externer Statuspuffer, im 'szStatusFmtStr' steht ein Fehlertext,
			uStatusFmtID = System.BitConverter.ToUInt32(data, index); index += 4; // definiert im ELVAZO-IR StatusStringLookup
			dwLiveImageNo = System.BitConverter.ToUInt32(data, index); index += 4; // actual image number of line
			fScalMin = System.BitConverter.ToSingle(data, index); index += 4; // scale minimum
			fScalMax = System.BitConverter.ToSingle(data, index); index += 4; // scale maximum
			bLineMode = data[index]; index++;			// Betriebsart siehe eMode = (ModeAutoma, ModeManu, ModeOff);
			bActSectIdx = data[index]; index++;			// Sektor in 'Automatik'
			bMaxAlarm = data[index]; index++;				// aggregated alarm 'Max'
			// This pad puts fActMax at + 112.
			index++;					// for alignment only !!DO NOT REMOVE!!

			fActMax = System.BitConverter.ToSingle(data, index); index += 4; // Messwert: Maximum
			bTrendAlarm = data[index]; index++;			// aggregated alarm 'Trend'
			// These three pads put fActTrend at + 120.
			index++;					// for alignment only !!DO NOT REMOVE!!
			index++;					// for alignment only !!DO NOT REMOVE!!
			index++;					// for alignment only !!DO NOT REMOVE!!
			fActTrend = System.BitConverter.ToSingle(data, index); index += 4; // Messwert: Trending

			bSpotAlarm = data[index]; index++;			// aggregated alarm 'SpotTemp'
			bSpotC1 = data[index]; index++;				// Sollwert C1 siehe eModeGlobSpotTemp = (ModeRemoteSpotTemp, ModeSpotKeinAlarm, ModeSpotGehAuf)
			bSpotC2 = data[index]; index++;				// Sollwert C2 siehe eModeGlobSpotTemp = (ModeRemoteSpotTemp, ModeSpotKeinAlarm, ModeSpotGehAuf)
			// This pad puts fPruefMaxAlarm_Cause at + 128.
			index++;					// for alignment only !!DO NOT REMOVE!!

			fPruefMaxAlarm_Cause = System.BitConverter.ToSingle(data, index); index += 4; // Pruefwert: bei Alarm
			fPruefTrendAlarm_Cause = System.BitConverter.ToSingle(data, index); index += 4; // Pruefwert: bei Trend
			bSNKPos = data[index]; index++;           		// Schwenkkopfposition z. B. PWertLocHochvakuum
			// This pad puts the pan bit position at + 138 on a 2-byte boundary.
			index++;					// for alignment only !!DO NOT REMOVE!!
			wSNKPanBit = System.BitConverter.ToUInt16(data, index); index += 2;      // Position des Schenkels in Bit-Schritten
			wSNKTiltBit = System.BitConverter.ToUInt16(data, index); index += 2;      // Position des Kopfes in Bit-Schritten
			// These two pads put fSNKPanGrad at + 144.
			index++;					// for alignment only !!DO NOT REMOVE!!
			index++;					// for alignment only !!DO NOT REMOVE!!
			fSNKPanGrad = System.BitConverter.ToSingle(data, index); index += 4;      // Position des Schenkels in Grad [°]
			fSNKTiltGrad = System.BitConverter.ToSingle(data, index); index += 4;      // Position des Kopfes in Grad [°]
			bSNKCmd = data[index]; index++;           		//eSchenkel = (sES = Enable Scan; sRS = Reset Scantabelle; sRP = Request Position)
			bSNKSelSpeed = data[index]; index++;      		//Schrittweise Drehzahl = (SnkSelSpeed1, SnkSelSpeed2, SnkSelSpeed3)
			bAutoTemplate = data[index]; index++;     		//Autmatikbetrieb mit Einbandschablone
			bTemplateNo = data[index]; index++;       		//Einbandschablone
			// The index is at + 156, already on a 4-byte boundary, so no pad follows: the schedule
			// time is read at + 156, Tau at + 160, TU at + 164 and the active flag at + 168.

			// time of change AutomaticTemplate
			dwTimeScheduleChanged = System.BitConverter.ToUInt32(data, index); index += 4;
			// B. liefert Kesselwanddicke in Z. GetCo2TempTau
			fActTau = System.BitConverter.ToSingle(data, index); index += 4;
			// B. liefert Kesselwanddicke in Z. GetCo2CtempUmg
			fActTU = System.BitConverter.ToSingle(data, index); index += 4;
			// activ flag
			bBBactiv = data[index]; index++;
			// The text runs from + 169 to + 198. A shorter data array makes BlockCopy throw
			// ArgumentException.
			System.Buffer.BlockCopy(data, index, szBBStatusStr, 0, 30);
		}
		private Byte[] szBBStatusStr = new Byte[30]; // Zusatztext zu 'Achtung Ofenwand (dicke"; 4 Worte...)
	}
}
