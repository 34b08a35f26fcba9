// Part of the stand-in for the fire-detection server: the state of one camera line, as its
// status replies report it.
using System;
using System.Diagnostics;
using System.Text;

namespace FdsServer
{
    public class LineState
    {
        public const int ManualSeconds = 300;
        public const double DegreesPerSecond = 10;
        public const int AutoTourSeconds = 5;
        public const int PanoramaWidth = 960;
        public const int PanoramaHeight = 240;

        public readonly int Index;
        public string Name;
        public string[] SectorNames;
        public bool WithSNK = true;
        public bool WithVisCam;
        public bool WithPanorama = true;

        // Mode: 0 auto, 1 manual external, 2 manual internal, 3 setup.
        public byte Mode;
        /// <summary>
        /// The connection that set manual mode; null when nobody of this server's clients holds it.
        /// </summary>
        public object ManualHolder;
        public byte SectorIndex;
        public byte LineAlarm;
        /// <summary>
        /// A camera fault on this line (its line status fails).
        /// </summary>
        public bool LineError;
        public double Pan;
        public double Tilt;
        public byte SNKCmd;

        // What the app sent last, for a reader to check.
        public byte LastImageCompression;
        public byte LastPanoramaCompression;
        public byte LastSectorRequest = 255;
        public int ResetAlarmCount;
        public int StatusRequests;

        readonly Stopwatch clock = Stopwatch.StartNew();
        double lastUpdate;
        double manualUntil;
        double nextTourStep = AutoTourSeconds;

        public LineState(int index, int sectors)
        {
            Index = index;
            Name = "Line " + (index + 1);
            SectorNames = new string[sectors];
            for (int i = 0; i < sectors; i++)
                SectorNames[i] = "L" + (index + 1) + " Sector " + (char)('A' + i);
        }

        double Now => clock.Elapsed.TotalSeconds;

        /// <summary>
        /// Moves time on: the swivel head turns while a direction is set, manual mode runs out,
        /// and in automatic mode the tour goes on to the next sector.
        /// </summary>
        public void Update()
        {
            double now = Now;
            double dt = now - lastUpdate;
            lastUpdate = now;

            double step = DegreesPerSecond * dt;
            switch (SNKCmd)
            {
                case 1: Tilt += step; break;
                case 2: Tilt += step; Pan += step; break;
                case 3: Pan += step; break;
                case 4: Tilt -= step; Pan += step; break;
                case 5: Tilt -= step; break;
                case 6: Tilt -= step; Pan -= step; break;
                case 7: Pan -= step; break;
                case 8: Tilt += step; Pan -= step; break;
            }

            if (Mode == 2 && ManualHolder != null && now >= manualUntil)
            {
                Mode = 0;
                ManualHolder = null;
                SNKCmd = 0;
            }

            if (Mode == 0 && now >= nextTourStep)
            {
                SectorIndex = (byte)((SectorIndex + 1) % SectorNames.Length);
                nextTourStep = now + AutoTourSeconds;
            }
        }

        public int RemainingManualSeconds => Mode == 2 && ManualHolder != null ? Math.Max(0, (int)Math.Ceiling(manualUntil - Now)) : -1;

        /// <summary>
        /// 0 sets automatic mode, 2 manual mode held by the connection that asks. Manual mode of
        /// another client and setup mode cannot be changed.
        /// </summary>
        public void SetMode(byte mode, object connection)
        {
            if (Mode == 3 || (Mode != 0 && ManualHolder != connection))
                return;
            if (mode == 2)
            {
                Mode = 2;
                ManualHolder = connection;
                manualUntil = Now + ManualSeconds;
            }
            else if (mode == 0)
            {
                Mode = 0;
                ManualHolder = null;
                SNKCmd = 0;
                nextTourStep = Now + AutoTourSeconds;
            }
        }

        public bool HeldBy(object connection) => Mode == 2 && ManualHolder == connection;

        public byte StatusStringId
        {
            get
            {
                if (LineAlarm == 2) return 1;      // alarm
                if (LineAlarm == 1) return 14;     // pre-alarm
                if (Mode == 3) return 12;          // setup mode
                if (Mode == 1) return 4;           // manual mode external
                if (Mode == 2) return 5;           // manual mode internal
                return 7;                          // checking
            }
        }

        /// <summary>
        /// The 200-byte status record, at the offsets the app reads.
        /// </summary>
        /// <summary>
        /// systemError is the application's own fault (its power supply), the same on every line.
        /// </summary>
        public byte[] Status(object connection, byte systemAlarm, bool systemError)
        {
            var s = new byte[200];
            for (int i = 0; i <= 5; i++) s[i] = 1;
            if (systemError)
            {
                s[2] = 0;   // power supply
                s[5] = 0;   // application status
            }
            s[12] = systemAlarm;
            for (int i = 13; i <= 22; i++) s[i] = 1;
            s[24] = 1;
            if (LineError)
            {
                s[16] = 0;  // camera temperature
                s[24] = 0;  // line status
            }
            int remaining = RemainingManualSeconds;
            ushort raw = remaining < 0 ? (ushort)0 : (ushort)~(ushort)remaining;
            s[25] = (byte)(raw >> 8);
            s[26] = (byte)raw;
            s[29] = (byte)(HeldBy(connection) ? 1 : 0);
            s[30] = LineAlarm;
            s[31] = 1;
            byte[] text = Encoding.UTF8.GetBytes(SectorNames[SectorIndex] + ": ");
            Array.Copy(text, 0, s, 32, Math.Min(text.Length, 59));
            BitConverter.GetBytes((uint)StatusStringId).CopyTo(s, 92);
            BitConverter.GetBytes((float)0).CopyTo(s, 100);
            BitConverter.GetBytes((float)1200).CopyTo(s, 104);
            s[108] = Mode;
            s[109] = SectorIndex;
            s[110] = LineAlarm;
            BitConverter.GetBytes(LineAlarm == 2 ? 950f : 320f).CopyTo(s, 112);
            BitConverter.GetBytes((float)Pan).CopyTo(s, 144);
            BitConverter.GetBytes((float)Tilt).CopyTo(s, 148);
            s[152] = SNKCmd;
            return s;
        }

        public byte[] Config(int maps)
        {
            var c = new byte[96 + 40 * SectorNames.Length + 256];
            c[4] = (byte)maps;
            c[12] = (byte)(WithSNK ? 1 : 0);
            c[17] = (byte)(WithVisCam ? 1 : 0);
            c[18] = (byte)(WithPanorama ? 1 : 0);
            PutString(c, 25, Name, 40);
            PutString(c, 65, "CAM" + (Index + 1), 10);
            PutString(c, 75, "GigE", 20);
            c[95] = (byte)SectorNames.Length;
            for (int i = 0; i < SectorNames.Length; i++)
            {
                PutString(c, 96 + 40 * i, SectorNames[i], 40);
                c[96 + 40 * SectorNames.Length + i] = 1;
            }
            return c;
        }

        public byte[] PanoramaInfo()
        {
            var p = new byte[28];
            BitConverter.GetBytes((uint)1).CopyTo(p, 0);
            BitConverter.GetBytes(-90f).CopyTo(p, 4);
            BitConverter.GetBytes(90f).CopyTo(p, 8);
            BitConverter.GetBytes(-20f).CopyTo(p, 12);
            BitConverter.GetBytes(20f).CopyTo(p, 16);
            BitConverter.GetBytes(PanoramaWidth).CopyTo(p, 20);
            BitConverter.GetBytes(PanoramaHeight).CopyTo(p, 24);
            return p;
        }

        /// <summary>
        /// The sector under a panorama pixel column, from 0.
        /// </summary>
        public int SectorAt(int x)
        {
            int sector = x * SectorNames.Length / PanoramaWidth;
            return Math.Clamp(sector, 0, SectorNames.Length - 1);
        }

        static void PutString(byte[] data, int offset, string text, int size)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            Array.Copy(bytes, 0, data, offset, Math.Min(bytes.Length, size - 1));
        }
    }
}
