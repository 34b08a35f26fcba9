using System;
using DorreLin.Client;
using Xamarin.Forms;

namespace DorreLin
{
    /// <summary>
    /// One camera line: its configuration, its latest data and the commands the pages set for its
    /// polling loop to send.
    /// </summary>
    public class LineViewModel : ViewModelBase
    {
        private LineData _LineData = new LineData();
        public LineData LineData
        {
            get { return _LineData; }
            set { _LineData = value; OnPropertyChanged("LineData"); }
        }

        private ErrorState _ConnectionState = ErrorState.OK;
        public ErrorState ConnectionState
        {
            get { return _ConnectionState; }
            set { SetProperty(ref _ConnectionState, value, "ConnectionState"); }
        }

        public bool Connected;

        public TDIAS_FDSSCL_LINE_CONFIG_GET LineConfig = new TDIAS_FDSSCL_LINE_CONFIG_GET();
        public TDIAS_FDSSCL_PANORAMA_INFO_ITEM PanoramaInfo = new TDIAS_FDSSCL_PANORAMA_INFO_ITEM();

        public string LineName
        {
            get { return LineConfig.LineName; }
        }

        public string SystemName
        {
            get { return ((App)Application.Current).AppData.SystemViewModel.SystemName; }
        }

        /// <summary>
        /// The sector whose image the sector views request, from 0.
        /// </summary>
        public int SectorIndex;

        /// <summary>
        /// The tour position the server reports, from 1.
        /// </summary>
        public string SectorNumber
        {
            get { return LineData.LineState.GetTourPositionString(); }
        }

        // Commands, sent and cleared by the line's polling loop.
        public bool QuitAlarm;
        public bool SetModeManu;
        public bool SetModeAuto;
        public SNKCmd SNKCmd;
        public bool SetSNKCmd;
        public int SecTourPos;
        public bool SetTourPosSector;
        public TTourPosFromPan PanTourPos = new TTourPosFromPan();
        public bool SetTourPosFromPan;
        public bool SetTourPosFromPanWithAutoMode;

        /// <summary>
        /// Scales a tap on the shown panorama to the panorama's own pixels and asks for the tour
        /// position there; withAutoMode first switches the line to manual mode.
        /// </summary>
        public void TourPosFromPan(float x, float y, int width, int height, bool withAutoMode)
        {
            if (width <= 0 || height <= 0)
                return;
            PanTourPos.p_image = new Tuple<int, int>((int)(x * PanoramaInfo.Pixel_H / width), (int)(y * PanoramaInfo.Pixel_V / height));
            SetTourPosFromPanWithAutoMode = withAutoMode;
            SetTourPosFromPan = true;
        }

        public string[] GetSectorNameArray()
        {
            if (LineConfig.SectorNames == null)
                return new string[0];
            return LineConfig.SectorNames.ToArray();
        }

        public string GetSectorNameFromIdx(int index)
        {
            if (LineConfig.SectorNames == null || index < 0 || index >= LineConfig.SectorNames.Count)
                return (index + 1).ToString();
            return LineConfig.SectorNames[index];
        }
    }
}
