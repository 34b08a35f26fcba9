/*
 * Shows one line of a multi-line system as a Xamarin.Forms page. It takes the current
 * LineViewModel from SystemViewModel and builds an ordered list of swipeable views, whose members
 * depend on the system and line configuration. It then sets SystemViewModel's Refresh flags so
 * that the stream for the visible view is the one refreshed. Two bindable properties, bound in
 * OnAppearing, redraw the status labels whenever the line data or connection state changes. Taps
 * and drags do not call into the line directly; they set command flags on LineViewModel, such as
 * mode, alarm quit, tour position and SNK command.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorreLin {
	[XamlCompilation (XamlCompilationOptions.Compile)]
	public partial class LinePage : BasePage {
		/// <summary>
		/// The binding set in OnAppearing has no Source, so it resolves against BindingContext (the
		/// current LineViewModel). Each new LineData object therefore triggers OnLineDataChanged,
		/// which redraws both the connection-dependent and the data-dependent labels.
		/// </summary>
		public static readonly BindableProperty LineDataProperty= BindableProperty.Create(
			"LineData", typeof(LineData), typeof(LinePage), null,
			propertyChanged: OnLineDataChanged);
		/// <summary>
		/// The binding uses LineViewModel as an explicit Source, so it is not carried along by
		/// BindingContext changes. LineSwipe must set it again for the new line. A change redraws
		/// only the connection-dependent labels.
		/// </summary>
		public static readonly BindableProperty ConnectionErrorStateProperty= BindableProperty.Create(
			"ConnectionErrorState", typeof(ErrorState), typeof(LinePage), ErrorState.OK,
			propertyChanged: OnConnectionErrorStateChanged);
		/// <summary>
		/// This is reassigned in LineSwipe, so every handler acts on the line selected at the
		/// moment the event fires.
		/// </summary>
		LineViewModel LineViewModel;
		/// <summary>
		/// This is application-wide login state. The page reads Userlevel from it and writes the
		/// auto-connect flags.
		/// </summary>
		LoginViewModel LoginViewModel;

		public LinePage () {
			InitializeComponent ();
			// The page shows whichever line SystemViewModel marks as current at construction,
			// until LineSwipe picks another.
			LineViewModel = SystemViewModel.Lines [SystemViewModel.CurrentLine];
			LoginViewModel = ((App)Application.Current).AppData.LoginViewModel;
			// The label is hidden only for systems without SNK here. LineSwipe later sets its
			// visibility per line from that line's bLineWithSNK.
			if (!SystemViewModel.GetIsSystemWithSNK()) {
				snkStatusLabel.IsVisible = false;
			}
			BindingContext = LineViewModel;
			grid.BindingContext = LineViewModel;
			// The map view binds to SystemViewModel instead of the line, which matches CurrentMap
			// being kept on SystemViewModel rather than on a line.
			imageMap.BindingContext = SystemViewModel;
			lineNavigationLabel.BindingContext = LineViewModel;
			notificationIcon.BindingContext = ((App)Application.Current).AppData.NotificationViewModel;

			// The order of ViewSwipes is the swipe order, and imageLive is at index 0, which
			// ChangeViewToLiveImage relies on. ViewHasGotAScale gets one false per view so the two
			// lists stay parallel. Example: a VisCam system without panorama, on a line with
			// VisCam, gives live, VisCam, sector IR, sector Vis and map, which is 5 views.
			ViewSwipes.Add (imageLive);
			ViewHasGotAScale.Add (false);
			if (SystemViewModel.GetIsSystemWithVisCam()) {
				ViewSwipes.Add (imageVisCam);
				ViewHasGotAScale.Add (false);
			}
			// Panorama and the sector overviews are alternatives. A panorama system gets no sector
			// views, and the Vis sector view additionally needs the line to have VisCam.
			if (SystemViewModel.GetIsSystemWithPanorama()) {
				ViewSwipes.Add (imagePanorama);
				ViewHasGotAScale.Add (false);
			} else {
				ViewSwipes.Add (sectorImageIR);
				ViewHasGotAScale.Add (false);
				if(LineViewModel.LineConfig.bLineWithVisCam) {
					ViewSwipes.Add (sectorImageVisCam);
					ViewHasGotAScale.Add (false);
				}
			}
			// The map is appended last, after whichever views the configuration added.
			ViewSwipes.Add (imageMap);
			ViewHasGotAScale.Add (false);

			lineNavigationLabel.Text1 = DorreLin.Resources.StringResources.DorreLin_LineNavigation_IRLiveImage;
			// CheckNavigationLabel indexes ViewSwipes, so it must run only after the list has been
			// filled.
			CheckNavigationLabel ();

			// With a single line there is no line list to return to, so the back label reads as
			// disconnect. DoExit then closes the connection.
			if (SystemViewModel.Lines.Count == 1) {
				backLabel.Text=DorreLin.Resources.StringResources.DorreLin_SystemStatus_Label_Disconnect;
			}

			// Only the live stream is refreshed at first, matching imageLive as the first view in
			// ViewSwipes.
			SystemViewModel.RefreshLiveImage = true;
			SystemViewModel.RefreshPanoramaImage = false;
			SystemViewModel.RefreshMapImage = false;
			SystemViewModel.RefreshVisCamImage = false;
			SystemViewModel.RefreshSectorImage = false;
			SystemViewModel.RefreshVisSectorImage = false;
			imageLive.BasePage = this;
			imageMap.BasePage = this;
			imagePanorama.BasePage = this;
			imageVisCam.BasePage = this;
			sectorImageIR.BasePage = this;
			sectorImageVisCam.BasePage = this;
	    }

		protected override void OnSizeAllocated(double width, double height)
		{
			base.OnSizeAllocated(width, height);
			// The layout is changed only when the orientation actually changed, not on every size
			// pass. A hidden status column stays collapsed; ShowStatus widens it again.
			if (PortraitModeChanged) {
				if(IsInPortraitMode)
				{
					// Portrait uses a 0.15-star header row, while landscape lets it size to
					// content. The column widths of 6 and 5 star are the same values ShowStatus
					// uses, so both paths agree.
					grid.RowDefinitions.ElementAt (0).Height = new GridLength (0.15, GridUnitType.Star);
					if (statusStack.IsVisible)
						grid.ColumnDefinitions.ElementAt (0).Width = new GridLength (6, GridUnitType.Star);
				} else {
					grid.RowDefinitions.ElementAt (0).Height = GridLength.Auto;
					if (statusStack.IsVisible)
						grid.ColumnDefinitions.ElementAt (0).Width = new GridLength (5, GridUnitType.Star);
				}
			}
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
			// Fullscreen is requested again every time the page appears, including on return from
			// NotificationPage.
			DependencyService.Get<IFullscreen>().ActivateFullscreen();
			// When these bindings are applied they fire the change callbacks. Those callbacks
			// redraw only when a LinePage is on top of a stack of at least two pages.
			SetBinding(LineDataProperty,
					new Binding() { Path="LineData" }
			);
			SetBinding(ConnectionErrorStateProperty,
					new Binding() { Source = LineViewModel, Path = "ConnectionState"}
		    );
			LoginViewModel.AutoInitConnectionSuccess = false;
			// The swipe bar is sized to the view count built in the constructor, for example 5 for
			// the configuration traced there.
			swipeBar.Init (ViewSwipes.Count);
			swipeBar.Show ();
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();
		}

		protected override void OnResume(){
		}

		/// <summary>
		/// Text3 replaces Text2 when line switching is unavailable: either the system has one line,
		/// or the map view is shown, where LineSwipe changes maps instead of lines.
		/// </summary>
		protected void CheckNavigationLabel(){
			if (SystemViewModel.Lines.Count == 1) {
				lineNavigationLabel.SetText2Visible (false);
				lineNavigationLabel.SetText3Visible (true);
			} else if (ViewSwipes[CurrentSwipe] == imageMap) {
				lineNavigationLabel.SetText2Visible (false);
				lineNavigationLabel.SetText3Visible (true);
			} else {
				lineNavigationLabel.SetText2Visible (true);
				lineNavigationLabel.SetText3Visible (false);
			}
		}

		/// <summary>
		/// Returning false leaves the back press unhandled, so the default back navigation still
		/// runs after DoExit. The base result is discarded.
		/// </summary>
		protected override bool OnBackButtonPressed() {
			DoExit ();
			base.OnBackButtonPressed();
			return false;
		}

		public void OnExitTapped(object sender, EventArgs args) {
			DoExit ();
			// A tap has no built-in back action, so the page pops itself after DoExit.
			Navigation.PopAsync ();
		}

		void DoExit()
		{
			if (SystemViewModel.Lines.Count == 1) {
				((App)Application.Current).CloseClientConnection();
				LoginViewModel.AutoInitConnection = false;
			} else {
				SystemViewModel.CurrentLine = 0;
				SystemViewModel.RefreshLiveImage = true;
				SystemViewModel.RefreshPanoramaImage = false;
				SystemViewModel.RefreshMapImage = false;
				SystemViewModel.RefreshVisCamImage = false;
				SystemViewModel.RefreshSectorImage = false;
				SystemViewModel.RefreshVisSectorImage = false;
				SystemViewModel.RotateLines = true;
			}
		}

		public void OnNotificationTapped(object sender, EventArgs args)
		{
			Navigation.PushAsync (new NotificationPage());
		}

		/// <summary>
		/// A tap acts only on SNK lines that are in manual mode owned by this client and connected.
		/// The panorama's size is converted from dp to pixels before being passed with the tap
		/// position, and false is passed as the last argument. The page then jumps to the live
		/// view.
		/// </summary>
		public void OnPanoramaTapped(object sender, TapEventArgs args) {
			if (LineViewModel.LineConfig.bLineWithSNK && LineViewModel.LineData.LineState.GetManuModeFromThisClient () && LineViewModel.Connected) {
				IHelpers HelpersInterface = DependencyService.Get<IHelpers> ();
				LineViewModel.TourPosFromPan (args.X, args.Y, HelpersInterface.Metrics_ConvertDpToPixels ((int)imagePanorama.Width), HelpersInterface.Metrics_ConvertDpToPixels ((int)imagePanorama.Height),false);
				ChangeViewToLiveImage ();
			}
		}

		/// <summary>
		/// Unlike a single tap, a double tap requires AUTO_MODE instead of manual mode, and it
		/// passes true as the last argument to TourPosFromPan.
		/// </summary>
		public void OnPanoramaDoubleTapped(object sender, TapEventArgs args) {
			if (LineViewModel.LineConfig.bLineWithSNK && LineViewModel.LineData.OperationMode == Mode.AUTO_MODE && LineViewModel.Connected) {
				IHelpers HelpersInterface = DependencyService.Get<IHelpers> ();
				LineViewModel.TourPosFromPan (args.X, args.Y, HelpersInterface.Metrics_ConvertDpToPixels ((int)imagePanorama.Width), HelpersInterface.Metrics_ConvertDpToPixels ((int)imagePanorama.Height), true);
				ChangeViewToLiveImage ();
			}
		}

		/// <summary>
		/// This jumps straight to index 0 without going through ViewSwipe, so the swipe bar is not
		/// moved here. Only the panorama and live flags are touched because both callers start from
		/// the panorama view.
		/// </summary>
		void ChangeViewToLiveImage ()
		{
			LastSwipe = CurrentSwipe;
			CurrentSwipe = 0;
			SystemViewModel.RefreshPanoramaImage = false;
			SystemViewModel.RefreshLiveImage = true;
			CheckNavigationLabel ();
			lineNavigationLabel.Text1 = DorreLin.Resources.StringResources.DorreLin_LineNavigation_IRLiveImage;
			imagePanorama.IsVisible = false;
			imageLive.IsVisible = true;
		}

		/// <summary>
		/// The chosen name is matched back to its index, and the first match wins. Sector tour
		/// positions are 1-based: picking the third name sets SecTourPos to 3. A null result
		/// returns without restoring fullscreen. Cancel returns the cancel text, which matches no
		/// name, so nothing is set but fullscreen is restored.
		/// </summary>
		public async void OnSectorTapped(object sender, EventArgs args) {
			if (LineViewModel.LineConfig.bLineWithSNK && LineViewModel.LineData.LineState.GetManuModeFromThisClient () && LineViewModel.Connected ) {
				String[] sectorNames = LineViewModel.GetSectorNameArray ();
				string action = await DisplayActionSheet (DorreLin.Resources.StringResources.DorreLin_Message_Eingabe_SetTourPos, DorreLin.Resources.StringResources.DorreLin_Button_Cancel, null, sectorNames);
				if (action == null) {
					return;
				} else {
					for (int i = 0; i < sectorNames.Length; i++) {
						if (action == sectorNames [i]) {
							LineViewModel.SecTourPos = i + 1;
							LineViewModel.SetTourPosSector = true;
							break;
						}
					}
				}
				DependencyService.Get<IFullscreen> ().ActivateFullscreen ();
			}
		}

		/// <summary>
		/// There are four mode cases. Manual mode held by this client offers a switch to auto.
		/// Manual mode held by another client shows a blocked notice. Auto mode offers a switch to
		/// manual, showing the arrow grid at once if the live view is visible. Setup mode shows a
		/// blocked notice. Any other mode returns before fullscreen is restored.
		/// </summary>
		public async void OnModeTapped(object sender, EventArgs args) {

			if (!LineViewModel.Connected) {
				return;
			}
			if (LineViewModel.LineData.LineState.GetManuModeFromThisClient ()) {
				if (await DisplayAlert (DorreLin.Resources.StringResources.DorreLin_Message_Mode_Title, DorreLin.Resources.StringResources.DorreLin_Message_Mode_Auto_Text, DorreLin.Resources.StringResources.DorreLin_Message_Yes, DorreLin.Resources.StringResources.DorreLin_Message_No)) {
					LineViewModel.SetModeAuto = true;
				}
			} else {
				if((LineViewModel.LineData.OperationMode == Mode.MANU_MODE_EXT || LineViewModel.LineData.OperationMode == Mode.MANU_MODE_INT) && LineViewModel.LineData.LineState.GetManuModeFromThisClient () == false){
					((App)Application.Current).HelpersInterface.Alerts_ShowLongAlert (DorreLin.Resources.StringResources.DorreLin_Message_ModeBlocked_Title+"\n"+DorreLin.Resources.StringResources.DorreLin_Message_ModeBlocked_Manu_Text);
				}else if (LineViewModel.LineData.OperationMode == Mode.AUTO_MODE) {
					if (await DisplayAlert (DorreLin.Resources.StringResources.DorreLin_Message_Mode_Title, DorreLin.Resources.StringResources.DorreLin_Message_Mode_Manu_Text, DorreLin.Resources.StringResources.DorreLin_Message_Yes, DorreLin.Resources.StringResources.DorreLin_Message_No)) {
						LineViewModel.SetModeManu = true;
						if (ViewSwipes [CurrentSwipe] == imageLive) {
							imageLive.ShowArrowGrid (true);
						}
					}
				} else if (LineViewModel.LineData.OperationMode == Mode.SETUP_MODE) {
					((App)Application.Current).HelpersInterface.Alerts_ShowLongAlert (DorreLin.Resources.StringResources.DorreLin_Message_ModeBlocked_Title+"\n"+DorreLin.Resources.StringResources.DorreLin_Message_ModeBlocked_Setup_Text);
				} else {
					return;
				}
			}
			DependencyService.Get<IFullscreen>().ActivateFullscreen();
		}

		/// <summary>
		/// Only user level 1 can quit a line main alarm, and only while connected. Fullscreen is
		/// restored whatever the answer.
		/// </summary>
		public async void OnAlarmTapped(object sender, EventArgs args) {
			if (LoginViewModel.Userlevel == 1 && LineViewModel.LineData.AlarmStateSumLine == AlarmState.MainAlarm && LineViewModel.Connected) {
				if (await DisplayAlert (DorreLin.Resources.StringResources.DorreLin_Message_Quit_Title, DorreLin.Resources.StringResources.DorreLin_Message_Quit_Text, DorreLin.Resources.StringResources.DorreLin_Message_Yes, DorreLin.Resources.StringResources.DorreLin_Message_No)) {
					LineViewModel.QuitAlarm = true;
				}
				DependencyService.Get<IFullscreen>().ActivateFullscreen();
			}
		}

		public async void OnStatusTapped(object sender, EventArgs args) {
			if (!LineViewModel.Connected) {
				return;
			}

			// This ignores taps while a status request is still running, so repeated taps do not
			// send more requests.
			if (SystemViewModel.StatusIsRunning) {
				return;
			}

			// A system main alarm takes precedence over a system error. With user level 1,
			// confirming quits the alarm on every line. A user of another level with a main alarm
			// falls through to the error branch when the system also reports an error.
			if (LoginViewModel.Userlevel == 1 && LineViewModel.LineData.AlarmStateSumSystem == AlarmState.MainAlarm) {
				if (await DisplayAlert (DorreLin.Resources.StringResources.DorreLin_Message_Quit_Title, DorreLin.Resources.StringResources.DorreLin_Message_Quit_Text_All, DorreLin.Resources.StringResources.DorreLin_Message_Yes, DorreLin.Resources.StringResources.DorreLin_Message_No)) {
					foreach (LineViewModel line in SystemViewModel.Lines) {
						line.QuitAlarm = true;
					}
				}
				DependencyService.Get<IFullscreen> ().ActivateFullscreen ();
			} else if (LineViewModel.LineData.ErrorStateSumSystem == ErrorState.Error) {
				// The spinner stays up until HandleReceivedMessages receives SystemStatusInfoReady
				// or SystemStatusInfoCancelled.
				SystemViewModel.GetStatusInfo = true;
				activityIndicator.IsRunning = true;
				activityIndicatorFrame.IsVisible = true;
			}
		}

		public void OnLiveImageDragged(object sender, DragEventArgs args) {
			if (!LineViewModel.Connected) {
				return;
			}
			// Drags become SNK commands only when this client holds manual mode on an SNK line.
			// Otherwise they are dropped.
			if (LineViewModel.LineConfig.bLineWithSNK && LineViewModel.LineData.LineState.GetManuModeFromThisClient()) {
				LineViewModel.SNKCmd = args.SNKCmd;
				LineViewModel.SetSNKCmd = true;
			}
		}

		private static void OnLineDataChanged(BindableObject bindable, object oldValue, object newValue) 
		{
			LinePage linePage = (LinePage)bindable;
			// The callback is static per property and receives the page as bindable. It redraws
			// only when at least two pages are stacked and a LinePage, not necessarily this
			// instance, is on top. For example, a stack of login page and LinePage redraws, but
			// with NotificationPage on top it skips.
			if (linePage.Navigation.NavigationStack.Count >= 2 && linePage.Navigation.NavigationStack [linePage.Navigation.NavigationStack.Count - 1] is LinePage) {
				linePage.UpdateUIItemsNeedingConnectionStatus ();
				linePage.UpdateUIItems ();
			}
		}

		private static void OnConnectionErrorStateChanged(BindableObject bindable, object oldValue, object newValue) 
		{
			LinePage linePage = (LinePage)bindable;
			if (linePage.Navigation.NavigationStack.Count >= 2 && linePage.Navigation.NavigationStack [linePage.Navigation.NavigationStack.Count - 1] is LinePage) {
				linePage.UpdateUIItemsNeedingConnectionStatus ();
			}
		}

		/// <summary>
		/// While disconnected, or connected with a ConnectionState other than OK, both labels show
		/// only the connection error.
		/// </summary>
		void UpdateUIItemsNeedingConnectionStatus()
		{
			if (LineViewModel.Connected)
			{
				if(LineViewModel.ConnectionState == ErrorState.OK)
				{
					Color tempColor = (Color)Application.Current.Resources["okColor"];
					string tempString = DorreLin.Resources.StringResources.DorreLin_Status_OK;
					// For the system label, a main alarm outranks an error, so a system with both
					// shows main alarm.
					if (LineViewModel.LineData.AlarmStateSumSystem == AlarmState.MainAlarm)
					{
						tempColor = (Color)Application.Current.Resources["mainAlarmColor"];
						tempString = DorreLin.Resources.StringResources.DorreLin_Status_MainAlarm;
					}
					else if(LineViewModel.LineData.ErrorStateSumSystem == ErrorState.Error)
					{
						tempColor = (Color)Application.Current.Resources["errorColor"];
						tempString = DorreLin.Resources.StringResources.DorreLin_Status_Error;
					}
					systemStatusLabel.SetLabelText (DorreLin.Resources.StringResources.DorreLin_Label_System + ": "+tempString);
					systemStatusLabel.SetFrameColor (tempColor);

					// The title bar starts dark, then takes the sector alarm colour. A line error
					// or any mode other than AUTO then overrides that with the error colour.
					// Example: a sector pre-alarm in MANU_MODE_EXT shows the error colour.
					tempColor = (Color)Application.Current.Resources["darkSecondaryBGColor"];
					if(LineViewModel.LineData.AlarmStateSumSector == AlarmState.PreAlarm) {
						tempColor = (Color)Application.Current.Resources["preAlarmColor"];
					}else if(LineViewModel.LineData.AlarmStateSumSector == AlarmState.MainAlarm) {
						tempColor = (Color)Application.Current.Resources["mainAlarmColor"];
					}
					if(LineViewModel.LineData.ErrorStateSumLine == ErrorState.Error) {
						tempColor = (Color)Application.Current.Resources["errorColor"];
					}else if(LineViewModel.LineData.OperationMode != Mode.AUTO_MODE) {
						tempColor = (Color)Application.Current.Resources["errorColor"];
					}
					statusTitleBar.SetLabelText (LineViewModel.LineData.StatusTitleBarString);
					statusTitleBar.SetFrameColor (tempColor);
				}else{
					systemStatusLabel.SetLabelText (DorreLin.Resources.StringResources.DorreLin_ConnectionStatus_Error);
					systemStatusLabel.SetFrameColor ((Color)Application.Current.Resources["errorColor"]);
					statusTitleBar.SetLabelText (DorreLin.Resources.StringResources.DorreLin_ConnectionStatus_Error);
					statusTitleBar.SetFrameColor ((Color)Application.Current.Resources["errorColor"]);
				}
			}else{
				systemStatusLabel.SetLabelText (DorreLin.Resources.StringResources.DorreLin_ConnectionStatus_Error);
				systemStatusLabel.SetFrameColor ((Color)Application.Current.Resources["errorColor"]);
				statusTitleBar.SetLabelText (DorreLin.Resources.StringResources.DorreLin_ConnectionStatus_Error);
				statusTitleBar.SetFrameColor ((Color)Application.Current.Resources["errorColor"]);
			}
		}

		void UpdateUIItems()
		{
			String TempString = "";
			Color TempColor;

			// A mode outside the four cases leaves TempString empty, so the label shows no text.
			switch (LineViewModel.LineData.OperationMode)
			{
			case Mode.AUTO_MODE:
				TempString = DorreLin.Resources.StringResources.DorreLin_Mode_Auto;
				break;
			case Mode.MANU_MODE_EXT:
				TempString = DorreLin.Resources.StringResources.DorreLin_Mode_Manu_Ext;
				break;
			case Mode.MANU_MODE_INT:
				TempString = DorreLin.Resources.StringResources.DorreLin_Mode_Manu_Int;
				break;
			case Mode.SETUP_MODE:
				TempString = DorreLin.Resources.StringResources.DorreLin_Mode_Setup;
				break;
			}
			operationModeLabel.SetLabelText (TempString);
			operationModeLabel.SetFrameColor ((Color)(LineViewModel.LineData.OperationMode == Mode.AUTO_MODE ? Application.Current.Resources ["okColor"] : Application.Current.Resources ["errorColor"]));

			cameraStatusLabel.SetLabelText(DorreLin.Resources.StringResources.DorreLin_Label_Camera+": "+(LineViewModel.LineData.ErrorStateSumCam == ErrorState.OK ? DorreLin.Resources.StringResources.DorreLin_Status_OK : DorreLin.Resources.StringResources.DorreLin_Status_Error));
			cameraStatusLabel.SetFrameColor((Color)(LineViewModel.LineData.ErrorStateSumCam == ErrorState.OK ? Application.Current.Resources ["okColor"] : Application.Current.Resources ["errorColor"]));

			switch (LineViewModel.LineData.AlarmStateSumLine)
			{
			case AlarmState.PreAlarm:
				TempString = DorreLin.Resources.StringResources.DorreLin_Status_PreAlarm;
				TempColor = (Color)Application.Current.Resources ["preAlarmColor"];
				break;
			case AlarmState.MainAlarm:
				TempString = DorreLin.Resources.StringResources.DorreLin_Status_MainAlarm;
				TempColor = (Color)Application.Current.Resources ["mainAlarmColor"];
				break;
			default:
				TempString = DorreLin.Resources.StringResources.DorreLin_Status_NoAlarm;
				TempColor = (Color)Application.Current.Resources ["noAlarmColor"];
				break;
			}

			alarmStatusLabel.SetLabelText (TempString);
			alarmStatusLabel.SetFrameColor (TempColor);

			// Non-SNK lines skip this, so snkStatusLabel keeps its previous text. It is hidden for
			// such lines by the constructor or LineSwipe.
			if (LineViewModel.LineConfig.bLineWithSNK)
			{
				if (LineViewModel.LineData.ErrorStateSNK == ErrorState.OK) {
					snkStatusLabel.SetLabelText (DorreLin.Resources.StringResources.DorreLin_Label_SNK+": "+LineViewModel.LineData.SNKPositionString);
					snkStatusLabel.SetFrameColor ((Color)Application.Current.Resources ["okColor"]);
				} else {
					snkStatusLabel.SetLabelText (DorreLin.Resources.StringResources.DorreLin_Label_SNK+": "+DorreLin.Resources.StringResources.DorreLin_Status_Error);
					snkStatusLabel.SetFrameColor ((Color)Application.Current.Resources ["errorColor"]);
				}
			}

			tourPositionLabel.SetLabelText (DorreLin.Resources.StringResources.DorreLin_Label_Sector+": "+LineViewModel.SectorNumber);

			// The live view's manual flag follows whether this client holds manual mode, and is
			// refreshed with each LineData change.
			imageLive.IsManuMode = LineViewModel.LineData.LineState.GetManuModeFromThisClient ();
		}

		/// <summary>
		/// The status stack and logo slide left by the stack's current width over 750 ms. Only
		/// after that is the stack hidden and column 0 collapsed to zero. OnSizeAllocated leaves
		/// the collapsed column alone while the stack is hidden.
		/// </summary>
		protected override async void HideStatus() {
			double stackWidth = statusStack.Width;
			await Task.WhenAll(
				statusStack.TranslateTo (-stackWidth, 0, 750, Easing.CubicOut),
				logo.TranslateTo (-stackWidth, 0, 750, Easing.CubicOut)
				);
			statusStack.IsVisible = false;
			grid.ColumnDefinitions[0] = new ColumnDefinition{ Width = new GridLength (0, GridUnitType.Absolute) };
		}

		/// <summary>
		/// The column is restored before the slide back so the stack has room to appear in. It is 5
		/// star in landscape and 6 star in portrait, matching OnSizeAllocated.
		/// </summary>
		protected override async void ShowStatus(){
			grid.ColumnDefinitions[0] = new ColumnDefinition{ Width = new GridLength (5, GridUnitType.Star) };
			if(IsInPortraitMode){
				grid.ColumnDefinitions[0] = new ColumnDefinition{ Width = new GridLength (6, GridUnitType.Star) };
			}
			statusStack.IsVisible = true;
			await Task.WhenAll(
				statusStack.TranslateTo (0, 0, 750, Easing.CubicOut),
				logo.TranslateTo (0, 0, 750, Easing.CubicOut)
				);
		}

		protected override void ViewSwipe(bool Down) {
			// The view, refresh flag and label are chosen from CurrentSwipe as it stands when this
			// override runs, before base.ViewSwipe. The swipe bar is moved after base.ViewSwipe
			// and follows whatever index base leaves.
			View view = ViewSwipes [CurrentSwipe];

			// All flags are cleared first, so at most one stream is refreshed afterwards. None is
			// refreshed if the view matches no branch.
			SystemViewModel.RefreshPanoramaImage = false;
			SystemViewModel.RefreshMapImage = false;
			SystemViewModel.RefreshLiveImage = false;
			SystemViewModel.RefreshVisCamImage = false;
			SystemViewModel.RefreshSectorImage = false;
			SystemViewModel.RefreshVisSectorImage = false;

			CheckNavigationLabel ();

			if (view == imageLive) {
				SystemViewModel.RefreshLiveImage = true;
				lineNavigationLabel.Text1 = DorreLin.Resources.StringResources.DorreLin_LineNavigation_IRLiveImage;
				if (LineViewModel.LineData.LineState.GetManuModeFromThisClient()) {
					imageLive.ShowArrowGrid (true);
				}
			} else if (view == imageVisCam) {
				SystemViewModel.RefreshVisCamImage = true;
				lineNavigationLabel.Text1 = DorreLin.Resources.StringResources.DorreLin_LineNavigation_VisLiveImage;
			} else if (view == imagePanorama) {
				SystemViewModel.RefreshPanoramaImage = true;
				lineNavigationLabel.Text1 = DorreLin.Resources.StringResources.DorreLin_LineNavigation_Panorama;
			} else if (view == imageMap) {
				SystemViewModel.RefreshMapImage = true;
				// CurrentMap is 0-based, so map 0 is displayed as 1.
				lineNavigationLabel.Text1 = String.Format(DorreLin.Resources.StringResources.DorreLin_LineNavigation_Map, (SystemViewModel.CurrentMap + 1));
			} else if (view == sectorImageIR) {
				SystemViewModel.RefreshSectorImage = true;
				lineNavigationLabel.Text1 = String.Format(DorreLin.Resources.StringResources.DorreLin_LineNavigation_SektorOV, LineViewModel.GetSectorNameFromIdx(LineViewModel.SectorIndex));
			} else if (view == sectorImageVisCam) {
				SystemViewModel.RefreshVisSectorImage = true;
				lineNavigationLabel.Text1 = String.Format(DorreLin.Resources.StringResources.DorreLin_LineNavigation_SektorOVVis, LineViewModel.GetSectorNameFromIdx(LineViewModel.SectorIndex));
			}

			base.ViewSwipe(Down);

			swipeBar.MoveToPosition (CurrentSwipe);
		}

		protected override void LineSwipe(bool Left) {
			View view = ViewSwipes[CurrentSwipe];
			// On the live, VisCam and panorama views, this changes lines; with one line it returns
			// before base.LineSwipe. The view list is not rebuilt, so the set of views stays as
			// built in the constructor.
			if (view == imageLive || view == imageVisCam || view == imagePanorama) {
				if (SystemViewModel.Lines.Count == 1)
				{
					return;
				}
				int newLine;
				if (Left) {
					newLine = SystemViewModel.GetNextLineIndex ();
				} else {
					newLine = SystemViewModel.GetPreviousLineIndex ();
				}
				SystemViewModel.CurrentLine = newLine;

				if(!SystemViewModel.Lines [newLine].LineConfig.bLineWithSNK)
				{
					snkStatusLabel.IsVisible=false;
				}else{
					snkStatusLabel.IsVisible=true;
				}

				// Both bindings are set again because ConnectionState uses an explicit Source.
				// Applying them fires the change callbacks, which redraws the labels for the new
				// line.
				LineViewModel = SystemViewModel.Lines [newLine];
				BindingContext = LineViewModel;
				grid.BindingContext = LineViewModel;
				lineNavigationLabel.BindingContext = LineViewModel;
				SetBinding(LineDataProperty,
						new Binding() { Path="LineData" }
				);
				SetBinding(ConnectionErrorStateProperty,
						new Binding() { Source = LineViewModel, Path = "ConnectionState"}
				);
			} else if (view == imageMap) {

				// Maps wrap around in both directions. With 3 maps and CurrentMap 0, Left gives 2;
				// with CurrentMap 2, the other direction gives 0. One map or none returns before
				// base.LineSwipe.
				if (LineViewModel.LineConfig.bAppNumMaps <= 1) {
					return;
				}
				int CurrentMap = SystemViewModel.CurrentMap;
				if (Left) {
					CurrentMap--;
					if (CurrentMap < 0) {
						CurrentMap = LineViewModel.LineConfig.bAppNumMaps - 1;
					}
				} else {
					CurrentMap++;
					if (CurrentMap >= LineViewModel.LineConfig.bAppNumMaps) {
						CurrentMap = 0;
					}
				}
				SystemViewModel.CurrentMap = CurrentMap;
				lineNavigationLabel.Text1 = String.Format (DorreLin.Resources.StringResources.DorreLin_LineNavigation_Map, (SystemViewModel.CurrentMap + 1));
			} else if (view == sectorImageIR || view == sectorImageVisCam) {
				// Sectors wrap opposite to maps: Left increments. With 4 sectors, index 3 plus
				// Left gives 0, and index 0 in the other direction gives 3. A single sector
				// returns before base.LineSwipe.
				if (LineViewModel.LineConfig.bNumSectors == 1) {
					return;
				}
				int Sector = LineViewModel.SectorIndex;
				if (Left) {
					Sector++;
					if (Sector >= LineViewModel.LineConfig.bNumSectors) {
						Sector = 0;
					}
				} else {
					Sector--;
					if (Sector < 0) {
						Sector = LineViewModel.LineConfig.bNumSectors - 1;
					}
				}
				LineViewModel.SectorIndex = Sector;
				if (view == sectorImageIR) {
					lineNavigationLabel.Text1 = String.Format (DorreLin.Resources.StringResources.DorreLin_LineNavigation_SektorOV, LineViewModel.GetSectorNameFromIdx (LineViewModel.SectorIndex));
				} else {
					lineNavigationLabel.Text1 = String.Format (DorreLin.Resources.StringResources.DorreLin_LineNavigation_SektorOVVis, LineViewModel.GetSectorNameFromIdx (LineViewModel.SectorIndex));
				}
			}

			base.LineSwipe(Left);
		}

		/// <summary>
		/// The three subscriptions use this page as subscriber. SystemStatusInfoReady and
		/// SystemStatusInfoCancelled both clear the spinner started in OnStatusTapped. Only Ready
		/// then shows the collected status text and restores fullscreen.
		/// </summary>
		public override void HandleReceivedMessages(){
			base.HandleReceivedMessages ();
			MessagingCenter.Subscribe<Object>(this, "SystemStatusInfoReady", async (sender) =>  {
				activityIndicator.IsRunning=false;
				activityIndicatorFrame.IsVisible = false;
				await DisplayAlert(DorreLin.Resources.StringResources.DorreLin_Status_Error, SystemViewModel.GetStatusInfoString(), "OK");
				DependencyService.Get<IFullscreen>().ActivateFullscreen();
			});
			// The int payload is a sector index turned into a name for the notice shown after a
			// panorama tap sets a tour position.
			MessagingCenter.Subscribe<Object, int>(this, "SetTourPosFromPanInfo", (sender,value) =>  {
				((App)Application.Current).HelpersInterface.Alerts_ShowLongAlert (DorreLin.Resources.StringResources.DorreLin_Message_Eingabe_SetTourPosFromPan+"\r\n"+LineViewModel.GetSectorNameFromIdx(value));
				DependencyService.Get<IFullscreen>().ActivateFullscreen();
			});
			MessagingCenter.Subscribe<Object>(this, "SystemStatusInfoCancelled", (sender) =>  {
				activityIndicator.IsRunning=false;
				activityIndicatorFrame.IsVisible = false;
			});
		}

		/// <summary>
		/// This defers entirely to base and removes no subscription of its own.
		/// </summary>
		public override void UnsubscribeMessages(){
			base.UnsubscribeMessages ();
		}
	}
}
