/*
 * Holds the latest image buffers and the status record for one line, and turns them into
 * Xamarin.Forms image sources and status values for display. Each image has its own validity flag.
 * Every image getter makes the same three-way choice from its flag and its buffer: the embedded
 * placeholder when the flag is false, null when the flag is true but the buffer is null, and
 * otherwise a stream over the buffer. The error, alarm, mode, status text and scale properties
 * keep no state of their own and ask LineState on every read, so assigning a new LineState changes
 * all of them at once.
 */
using Xamarin.Forms;
using System.IO;
using DorreLin.Client;

namespace DorreLin
{
    public class LineData
    {
        /// <summary>
        /// Embedded resource that each image getter returns while its validity flag is false.
        /// </summary>
        const string placeholder_imagepath = "DorreLin.Resources.no_image.png";

        /// <summary>
        /// Set from outside this class and read only by the matching getter when its flag is true,
        /// so assign a buffer before raising its flag; a true flag with a null buffer yields null,
        /// not the placeholder.
        /// </summary>
        public byte[] LiveImageBuffer;
        public byte[] PanoramaBuffer;
        public byte[] ScaleBuffer;
        public byte[] VisImageBuffer;
        public byte[] SectorImageBuffer;
        public byte[] SectorVisImageBuffer;

        public uint lastPanoramaNo;

        // Bilder gültig?
        public bool LiveImageDataValid
        {
            get;
            set;
        }
        public bool PanoramaDataValid
        {
            get;
            set;
        }
        public bool VisCamDataValid
        {
            get;
            set;
        }
        public bool SectorDataValid
        {
            get;
            set;
        }
        public bool VisSectorDataValid
        {
            get;
            set;
        }

        /// <summary>
        /// Starts true, so a new instance reports data as ready before any buffer has been set.
        /// </summary>
        public bool NewDataReady = true;

        /// <summary>
        /// With all five flags false, every image getter shows the placeholder until data arrives,
        /// and LineState starts as a fresh record so the status properties can be read at once.
        /// </summary>
        public LineData()
        {
            // begin with invalid data by default
            LiveImageDataValid = false;
            PanoramaDataValid = false;
            VisCamDataValid = false;
            SectorDataValid = false;
            VisSectorDataValid = false;

            LineState = new TDIAS_FDSSCL_LINE_STATUS();
        }

        public TDIAS_FDSSCL_LINE_STATUS LineState { get; set; }

        /// <summary>
        /// Example: a true flag with a 2000-byte buffer gives a stream source, while a true flag
        /// with a null buffer gives null. The lambda reads LiveImageBuffer each time the stream is
        /// opened, so a buffer replaced after this getter ran is the one that loads, and each load
        /// gets its own MemoryStream.
        /// </summary>
        public ImageSource LiveImageSourceProperty
        {
            get
            {
                if (LiveImageDataValid)
                {
                    if (LiveImageBuffer != null)
                        return ImageSource.FromStream(() => new MemoryStream(LiveImageBuffer));
                    else
                        return null;
                }
                else
                {
                    return ImageSource.FromResource(placeholder_imagepath);
                }
            }
        }

        /// <summary>
        /// Same choice as LiveImageSourceProperty, keyed on VisCamDataValid and VisImageBuffer.
        /// </summary>
        public ImageSource VisImageSourceProperty
        {
            get
            {
                if (VisCamDataValid)
                {
                    if (VisImageBuffer != null)
                        return ImageSource.FromStream(() => new MemoryStream(VisImageBuffer));
                    else
                        return null;
                }
                else
                {
                    return ImageSource.FromResource(placeholder_imagepath);
                }
            }
        }

        /// <summary>
        /// Same choice, keyed on PanoramaDataValid and PanoramaBuffer.
        /// </summary>
        public ImageSource PanoramaSourceProperty
        {
            get
            {
                if (PanoramaDataValid)
                {
                    if (PanoramaBuffer != null)
                        return ImageSource.FromStream(() => new MemoryStream(PanoramaBuffer));
                    else
                        return null;
                }
                else
                {
                    return ImageSource.FromResource(placeholder_imagepath);
                }
            }
        }

        /// <summary>
        /// Same choice, keyed on SectorDataValid and SectorImageBuffer.
        /// </summary>
        public ImageSource SectorImageSourceProperty
        {
            get
            {
                if (SectorDataValid)
                {
                    if (SectorImageBuffer != null)
                        return ImageSource.FromStream(() => new MemoryStream(SectorImageBuffer));
                    else
                        return null;
                }
                else
                {
                    return ImageSource.FromResource(placeholder_imagepath);
                }
            }
        }

        /// <summary>
        /// Same choice, keyed on VisSectorDataValid and SectorVisImageBuffer.
        /// </summary>
        public ImageSource SectorVisImageSourceProperty
        {
            get
            {
                if (VisSectorDataValid)
                {
                    if (SectorVisImageBuffer != null)
                        return ImageSource.FromStream(() => new MemoryStream(SectorVisImageBuffer));
                    else
                        return null;
                }
                else
                {
                    return ImageSource.FromResource(placeholder_imagepath);
                }
            }
        }

        /// <summary>
        /// Computed by LineState on each read with nothing cached here, so a binding sees a new
        /// value only when it reads the property again.
        /// </summary>
        public ErrorState ErrorStateSumSystem
        {
            get { return LineState.GetErrorStateSumSystem(); }
        }

        public string SNKPositionString
        {
            get { return LineState.GetSNKPositionString(); }
        }

        public ErrorState ErrorStateSumLine
        {
            get { return LineState.GetErrorStateSumLine(); }
        }

        public ErrorState ErrorStateSumCam
        {
            get { return LineState.GetErrorStateSumCam(); }
        }

        public ErrorState ErrorStateSNK
        {
            get { return LineState.GetErrorStateSNK(); }
        }

        public AlarmState AlarmStateSumLine
        {
            get { return LineState.GetAlarmStateSumLine(); }
        }

        public AlarmState AlarmStateSumSector
        {
            get { return LineState.GetAlarmStateSumSector(); }
        }

        public AlarmState AlarmStateSumSystem
        {
            get { return LineState.GetAlarmStateSumSystem(); }
        }

        public Mode OperationMode
        {
            get { return LineState.GetOperationMode(); }
        }

        public string StatusTitleBarString
        {
            get { return LineState.GetStatusStr(); }
        }
        /// <summary>
        /// The scale bounds come from LineState on each read, like the status values above.
        /// </summary>
        public float ScaleMin
        {
            get { return LineState.GetScaleMin(); }
        }

        public float ScaleMax
        {
            get { return LineState.GetScaleMax(); }
        }
    }
}
