/*
 * Holds the app settings for binding: three compression rates, an image frequency, an app name and
 * a numeric app ID, each rate and the frequency paired with a string twin that formats and parses
 * "number unit" text. RestoreState fills the fields from StoreSettings using the same defaults as
 * the constructor, and SaveState writes them back under matching keys, so the two must keep key
 * names and value types in step. ForwardCommand can run only while AppName holds non-whitespace
 * text, and running it clears InitDue. RestoreState and the string setters write backing fields
 * directly, so they raise no change notifications.
 */
using Xamarin.Forms;
using System.Windows.Input;
using System;
using System.Text;

namespace DorreLin
{
	public class SettingsViewModel : ViewModelBase
	{
		/// <summary>
		/// Only the byte setters keep these rates within 0..100; the string setters accept any
		/// byte.
		/// </summary>
		private byte _CompressionRateMap;
		private byte _CompressionRatePanorama;
		private byte _CompressionRateImage;
		private int _Bildfrequenz;
		private string _AppName;
		private int _AppID;
		
		private bool _InitDue;
		public bool InitDue
		{
			get { return _InitDue; }
			set
			{
				SetProperty(ref _InitDue, value, "InitDue"); // setzt Flag für Änderung
			}
		}

		public bool DoDebugLogging;

		public ICommand ForwardCommand { get; private set; }

		/// <summary>
		/// The defaults 80, 50, 90 and 25 match the fallbacks in RestoreState, so a first start
		/// looks the same with or without stored values.
		/// </summary>
		public SettingsViewModel()
		{
			_CompressionRateMap = 80;
			_CompressionRatePanorama = 50;
			_CompressionRateImage = 90;
			_Bildfrequenz = 25;
			_AppName = "";
			_AppID = 0;

			ForwardCommand = new Command(ExecuteForward, ValidateForward);
		}
		private bool ValidateForward()
		{
			if (String.IsNullOrWhiteSpace(AppName))
				return false;
			return true;
		}
		/// <summary>
		/// Validates again because callers can invoke it directly and bypass CanExecute; with a
		/// blank name it does nothing.
		/// </summary>
		public void ExecuteForward()
		{
			if (!ValidateForward())
				return;

			InitDue = false;
		}

		/// <summary>
		/// Kompressionsrate für das Bild festlegen
		/// </summary>
		public string CompressionRateImageString
		{
			get
			{
				// string zur Anzeige
				return string.Format("{0} {1}", _CompressionRateImage, "%");
			}
			// Split() with no arguments splits on whitespace, so "75 %" gives "75" and then 75,
			// and a bare "75" works too. "abc" throws FormatException and "300" throws
			// OverflowException. There is no 0..100 check and no change notification here.
			set
			{
				string[] strSplit = value.Split(); // Split Zahl und Einheit
				_CompressionRateImage = Convert.ToByte(strSplit[0]);
			}
		}
		public byte CompressionRateImage
		{
			get
			{
				return _CompressionRateImage;
			}
			// A value over 100 is ignored, but the change is still announced, so a bound view
			// reads back and shows the old value. Example: with 90 stored, setting 120 leaves 90.
			set
			{
				if (value <= 100)
				{
					_CompressionRateImage = value;
				}
				OnPropertyChanged("CompressionRateImage");
			}
		}

		/// <summary>
		/// Kompressionsrate für das Kartenbild festlegen
		/// </summary>
		public string CompressionRateMapString
		{
			get
			{
				// string zur Anzeige
				return string.Format("{0} {1}", _CompressionRateMap, "%");
			}
			// Parses like CompressionRateImageString and has the same limits.
			set
			{
				string[] strSplit = value.Split(); // Split Zahl und Einheit
				_CompressionRateMap = Convert.ToByte(strSplit[0]);
			}
		}
		public byte CompressionRateMap
		{
			get
			{
				return _CompressionRateMap;
			}
			set
			{
				if (value <= 100)
				{
					_CompressionRateMap = value;
				}
				OnPropertyChanged("CompressionRateMap");
			}
		}

		/// <summary>
		/// Kompressionsrate für das Panoramabild festlegen
		/// </summary>
		public string CompressionRatePanoramaString
		{
			get
			{
				// string zur Anzeige
				return string.Format("{0} {1}", _CompressionRatePanorama, "%");
			}
			// Parses like CompressionRateImageString and has the same limits.
			set
			{
				string[] strSplit = value.Split(); // Split Zahl und Einheit
				_CompressionRatePanorama = Convert.ToByte(strSplit[0]);
			}
		}
		public byte CompressionRatePanorama
		{
			get
			{
				return _CompressionRatePanorama;
			}
			set
			{
				if (value <= 100)
				{
					_CompressionRatePanorama = value;
				}
				OnPropertyChanged("CompressionRatePanorama");
			}
		}


		public string BildfrequenzString
		{
			get
			{
				// string zur Anzeige
				return string.Format("{0} {1}", _Bildfrequenz, "Hz");
			}
			// Convert.ToInt32 accepts any int here, negative ones included.
			set
			{
				string[] strSplit = value.Split(); // Split Zahl und Einheit
				_Bildfrequenz = Convert.ToInt32(strSplit[0]);
			}
		}
		public int Bildfrequenz
		{
			get
			{
				return _Bildfrequenz;
			}
			// No range check and no change notification.
			set
			{
				_Bildfrequenz = value;
			}
		}

		public string AppName
		{
			get
			{
				return _AppName;
			}
			// value must not be null because Trim runs first, and an all-space name becomes empty.
			// ChangeCanExecute makes bound controls query ValidateForward again.
			set
			{
				string str = value.Trim();
				_AppName = str;
				if (ForwardCommand != null)
					((Command)ForwardCommand).ChangeCanExecute();
			}
		}

		public string AppIDString
		{
			get
			{
				// Example: 123456789 is shown as "123 456 789".
				return _AppID.ToString("### ### ###");
			}
		}
		public int AppID
		{
			get
			{
				return _AppID;
			}
		}
		public void CreateAppID()
		{
			Random rand = new Random(); // Instanz
			// The upper bound is exclusive, so IDs run from 100000000 to 999999998 and always have
			// nine digits, filling the three groups of AppIDString.
			int iNextNumber = rand.Next(100000000, 999999999);
			_AppID = iNextNumber;
				
		}

		/// <summary>
		/// InitDue is stored under a LoginViewModel key through SetBoolInverse, and RestoreState
		/// reads it with GetBoolInverse, so those two calls must stay paired.
		/// </summary>
		public void SaveState()
		{
			// Speichern der Werte im StoreSettings (Prebuilt Utility Functions)
			StoreSettings.SetByte("DorreLin_SettingsViewModel_CompressionRateMap", _CompressionRateMap);
			StoreSettings.SetByte("DorreLin_SettingsViewModel_CompressionRatePanorama", _CompressionRatePanorama);
			StoreSettings.SetByte("DorreLin_SettingsViewModel_CompressionRateImage", _CompressionRateImage);
			StoreSettings.SetInt("DorreLin_SettingsViewModel_Bildfrequenz", _Bildfrequenz);

			StoreSettings.SetBool("DorreLin_SettingsViewModel_DoDebugLogging", DoDebugLogging);

			StoreSettings.SetString("DorreLin_SettingsViewModel_AppName", _AppName);
			StoreSettings.SetInt("DorreLin_SettingsViewModel_AppID", _AppID);
				
			// schlechte Lösung:
			StoreSettings.SetBoolInverse("DorreLin_LoginViewModel_InitDue", _InitDue);
		}
		/// <summary>
		/// Assigns the fields directly, so no change notifications are raised and ForwardCommand is
		/// not queried again after the name loads.
		/// </summary>
		public void RestoreState()
		{
			// Werte aus dem StoreSettings wiederherstellen
			_CompressionRateMap = StoreSettings.GetByte("DorreLin_SettingsViewModel_CompressionRateMap", 80);
			_CompressionRatePanorama = StoreSettings.GetByte("DorreLin_SettingsViewModel_CompressionRatePanorama", 50);
			_CompressionRateImage = StoreSettings.GetByte("DorreLin_SettingsViewModel_CompressionRateImage", 90);
			_Bildfrequenz = StoreSettings.GetInt("DorreLin_SettingsViewModel_Bildfrequenz", 25);

			DoDebugLogging = StoreSettings.GetBool("DorreLin_SettingsViewModel_DoDebugLogging");

			_AppName = StoreSettings.GetString("DorreLin_SettingsViewModel_AppName");
			_AppID = StoreSettings.GetInt("DorreLin_SettingsViewModel_AppID", 0);
			// 0 means no ID was stored, so a new one is made; it is persisted only by a later
			// SaveState.
			if (_AppID == 0) { CreateAppID();  }

			// schlechte Lösung:
			_InitDue = StoreSettings.GetBoolInverse("DorreLin_LoginViewModel_InitDue");

		}

	}
}
