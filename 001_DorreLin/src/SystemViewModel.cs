/*
 * Keeps the connected system's lines, its map data, and public flags that say what to fetch, and
 * coordinates one status query at a time across the lines through MessagingCenter. Setting
 * GetStatusInfo to true sizes a per-line ready array, numbers the query and starts a timeout
 * timer. Each "SystemStatusInfoLineReady" message then marks one line, and once every connected
 * line is marked the query ends with "SystemStatusInfoReady". Having no connected line, a lost
 * connection or the timeout end the query with "SystemStatusInfoCancelled" instead.
 * ConnectionState and OperationMode are computed from the lines on every read, and the navigation
 * helpers wrap CurrentLine around the line count.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using DorreLin.Resources;
using Xamarin.Forms;

namespace DorreLin
{
    /// <summary>
    /// The connected system: its lines, what the pages ask the polling loops to fetch, and the
    /// status query of the system overview.
    /// </summary>
    public class SystemViewModel : ViewModelBase
    {
        /// <summary>
        /// A status query that has not heard from every connected line by then is cancelled.
        /// </summary>
        const int StatusInfoTimeoutMilliseconds = 5000;

        private string _SystemName = "";
        public string SystemName
        {
            get { return _SystemName; }
            set { SetProperty(ref _SystemName, value, "SystemName"); }
        }

        /// <summary>
        /// Getter-only, so binders always see this one collection and learn about added lines
        /// through its collection-changed events.
        /// </summary>
        public ObservableCollection<LineViewModel> Lines { get; } = new ObservableCollection<LineViewModel>();

        public void AddLine(LineViewModel line)
        {
            Lines.Add(line);
        }

        private ErrorState _ConnectionState = ErrorState.OK;
        /// <summary>
        /// The app connection's state; the system also counts as lost when none of its connected
        /// lines still gets data.
        /// </summary>
        public ErrorState ConnectionState
        {
            get
            {
                LineViewModel[] lines = Lines.ToArray();
                // Example: stored state OK, two lines, one connected but in Error and one not
                // connected. No line matches, so the result is Error. With no lines at all the
                // stored state decides alone.
                if (_ConnectionState == ErrorState.OK && (lines.Length == 0 || lines.Any(line => line.Connected && line.ConnectionState == ErrorState.OK)))
                    return ErrorState.OK;
                return ErrorState.Error;
            }
            // Notification fires only when the stored field changes; a change in a line's state
            // raises nothing here.
            set { SetProperty(ref _ConnectionState, value, "ConnectionState"); }
        }

        private SystemData _SystemData = new SystemData();
        public SystemData SystemData
        {
            get { return _SystemData; }
            // Assigning always notifies, even with the same instance, unlike the SetProperty-based
            // setters.
            set { _SystemData = value; OnPropertyChanged("SystemData"); }
        }

        public ErrorState ErrorStateSumSystem;
        public AlarmState AlarmStateSumSystem;

        /// <summary>
        /// The first line that is not in automatic mode gives the system's mode.
        /// </summary>
        public Mode OperationMode
        {
            get
            {
                // Example: lines in auto mode, then mode A, then mode B give A; an empty list
                // gives auto mode.
                foreach (LineViewModel line in Lines.ToArray())
                {
                    if (line.LineData.OperationMode != Mode.AUTO_MODE)
                        return line.LineData.OperationMode;
                }
                return Mode.AUTO_MODE;
            }
        }

        /// <summary>
        /// Index into Lines that GetNextLineIndex and GetPreviousLineIndex move from.
        /// </summary>
        public int CurrentLine;
        public int CurrentMap;
        public bool RotateLines = true;

        public bool RefreshLiveImage;
        public bool RefreshPanoramaImage;
        public bool RefreshMapImage;
        public bool RefreshVisCamImage;
        public bool RefreshSectorImage;
        public bool RefreshVisSectorImage;

        public bool SendToken;

        public bool StatusIsRunning;
        /// <summary>
        /// Indexed by a line's position in Lines and sized to the line count when a query starts.
        /// </summary>
        public bool[] StatusInfoReady = new bool[0];

        private bool _GetStatusInfo;
        /// <summary>
        /// Setting it starts a status query: every connected line fetches its status once, and
        /// "SystemStatusInfoReady" is sent when all are in.
        /// </summary>
        public bool GetStatusInfo
        {
            get { return _GetStatusInfo; }
            set
            {
                if (value)
                {
                    // The array is sized before the early-cancel check, so even a cancelled query
                    // leaves an array matching the current line count.
                    StatusInfoReady = new bool[Lines.Count];
                    StatusIsRunning = true;
                    _GetStatusInfo = true;
                    // Each query gets a fresh number so a timer still pending from an earlier
                    // query leaves a newer one alone. Example: query 1 finishes early and query 2
                    // starts; when query 1's timer fires, 1 differs from 2 and nothing is
                    // cancelled.
                    int query = ++statusQuery;
                    // ConnectionState is the computed getter, so a system whose connected lines
                    // all fail cancels at once.
                    if (!Lines.Any(line => line.Connected) || ConnectionState == ErrorState.Error)
                    {
                        // CancelStatusInfo assigns GetStatusInfo false, which re-enters this
                        // setter's else branch.
                        CancelStatusInfo();
                        return;
                    }
                    Device.StartTimer(TimeSpan.FromMilliseconds(StatusInfoTimeoutMilliseconds), () =>
                    {
                        if (StatusIsRunning && query == statusQuery)
                            CancelStatusInfo();
                        // Returning false makes the timer fire only once.
                        return false;
                    });
                }
                else
                {
                    // Clearing the flag alone leaves StatusIsRunning and any pending timer as they
                    // are; the ready handler and CancelStatusInfo clear StatusIsRunning
                    // themselves.
                    _GetStatusInfo = false;
                }
            }
        }

        private int statusQuery;

        public SystemViewModel()
        {
            MessagingCenter.Subscribe<object, int>(this, "SystemStatusInfoLineReady", (sender, lineIndex) =>
            {
                if (!StatusIsRunning || lineIndex >= StatusInfoReady.Length)
                    return;
                StatusInfoReady[lineIndex] = true;
                for (int i = 0; i < Lines.Count && i < StatusInfoReady.Length; i++)
                {
                    if (Lines[i].Connected && !StatusInfoReady[i])
                        return;
                }
                GetStatusInfo = false;
                StatusIsRunning = false;
                MessagingCenter.Send<object>(this, "SystemStatusInfoReady");
            });
        }

        void CancelStatusInfo()
        {
            GetStatusInfo = false;
            StatusIsRunning = false;
            MessagingCenter.Send<object>(this, "SystemStatusInfoCancelled");
        }

        /// <summary>
        /// One line per line: its name and the parts of its status that failed, or that it has no
        /// error.
        /// </summary>
        public string GetStatusInfoString()
        {
            // Parts are listed in the array's order. Example: a line "L1" with only its USV and
            // SNK flags false gives "L1: " followed by those two texts joined by ", ". TrimEnd
            // drops the newline after the last line.
            var text = new System.Text.StringBuilder();
            foreach (LineViewModel line in Lines)
            {
                var state = line.LineData.LineState;
                var failed = new[]
                {
                    Tuple.Create(state.bAppSteuerung_OK, StringResources.IDS_STEUERUNG),
                    Tuple.Create(state.bAppBedienpult_OK, StringResources.IDS_BEDIENPULT),
                    Tuple.Create(state.bAppUSV_OK, StringResources.IDS_USV),
                    Tuple.Create(state.bAppFFSystem_OK, StringResources.IDS_FFSYSTEM),
                    Tuple.Create(state.bAppHDD_OK, StringResources.IDS_DISKSPACE),
                    Tuple.Create(state.bLineInit_OK, StringResources.IDS_LINE_INIT),
                    Tuple.Create(state.bLineCamMode_OK, StringResources.IDS_FEHLERKANAL),
                    Tuple.Create(state.bLineDetTemp_OK, StringResources.IDS_SENSORTEMP),
                    Tuple.Create(state.bLineCamTemp_OK, StringResources.IDS_KAMERATEMP),
                    Tuple.Create(state.bLineCamConnect_OK, StringResources.IDS_KAMERACONNECT),
                    Tuple.Create(state.bLineSNK_OK, StringResources.IDS_SNK),
                    Tuple.Create(state.bLineUV_Air_OK, StringResources.IDS_UNTERVERTEILUNG_AIR),
                    Tuple.Create(state.bLineUV_State_OK, StringResources.IDS_UNTERVERTEILUNG_STATE),
                    Tuple.Create(state.bLineUV_Temp_OK, StringResources.IDS_UNTERVERTEILUNG_TEMP),
                    Tuple.Create(state.bLineAblauf_OK, StringResources.IDS_ABLAUF),
                    Tuple.Create(state.bVisualCamera_OK, StringResources.IDS_VISCAM),
                }.Where(part => !part.Item1).Select(part => part.Item2).ToArray();

                text.Append(line.LineName).Append(": ");
                text.AppendLine(failed.Length == 0 ? StringResources.DorreLin_Message_NoError : string.Join(", ", failed));
            }
            return text.ToString().TrimEnd();
        }

        public bool GetIsSystemWithSNK()
        {
            return Lines.Any(line => line.LineConfig.bLineWithSNK);
        }

        public bool GetIsSystemWithVisCam()
        {
            return Lines.Any(line => line.LineConfig.bLineWithVisCam);
        }

        public bool GetIsSystemWithPanorama()
        {
            return Lines.Any(line => line.LineConfig.bLineWithPanorama);
        }

        public int GetNextLineIndex()
        {
            // Wraps forward: with three lines and CurrentLine 2 this gives 0. An empty Lines
            // throws DivideByZeroException.
            return (CurrentLine + 1) % Lines.Count;
        }

        public int GetPreviousLineIndex()
        {
            // Adding Lines.Count keeps the left side non-negative, since C#'s % keeps the
            // dividend's sign. Example: CurrentLine 0 with three lines gives (0 - 1 + 3) % 3 = 2.
            return (CurrentLine - 1 + Lines.Count) % Lines.Count;
        }
    }
}
