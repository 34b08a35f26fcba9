// Stand-in for the Android device running the app: does what MainActivity does before the app
// runs, starts the real App, prints the shown page as text and takes typed steps that reach the
// same handlers as Android's touches (gesture recognizers, Completed, the image containers'
// events, the back key, sleep and resume).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using FFImageLoading.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace DorreLin.Host
{
    public class AppHost
    {
        public readonly MainThread MainThread = new MainThread();
        public HostPlatform Platform;
        public readonly HostDeviceInfo DeviceInfo = new HostDeviceInfo();
        public App App;

        public static readonly HostHelpers Helpers = new HostHelpers();
        public static readonly HostFullscreen Fullscreen = new HostFullscreen();
        public static readonly HostFirebase Firebase = new HostFirebase();

        AlertArguments pendingAlert;
        ActionSheetArguments pendingSheet;
        readonly List<string> errors = new List<string>();
        int drawnUris;
        int drawnToasts;
        int panGesture;

        static bool registered;

        /// <summary>
        /// Sets up the platform and starts the app, as MainActivity.OnCreate does.
        /// </summary>
        public void Start()
        {
            MainThread.Error += e => { lock (errors) errors.Add(e.GetType().Name + ": " + e.Message); };
            Platform = new HostPlatform(MainThread);
            MainThread.Invoke(() =>
            {
                Device.PlatformServices = Platform;
                Device.Info = DeviceInfo;
                Ticker.SetDefault(Platform.CreateTicker());
                if (!registered)
                {
                    DependencyService.Register<ISystemResourcesProvider, HostSystemResources>();
                    DependencyService.RegisterSingleton<IHelpers>(Helpers);
                    DependencyService.RegisterSingleton<IFullscreen>(Fullscreen);
                    DependencyService.Register<ILocalize, HostLocalize>();
                    DependencyService.RegisterSingleton<IFirebase>(Firebase);
                    DependencyService.Register<IStoreSettings, HostStoreSettings>();
                    registered = true;
                }

                MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, args) => pendingAlert = args);
                MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, (page, args) => pendingSheet = args);

                App = new App();
                var navigation = (NavigationPage)App.MainPage;
                navigation.Pushed += (sender, e) => Show(e.Page);
                navigation.Popped += (sender, e) =>
                {
                    e.Page.SendDisappearing();
                    Show(navigation.CurrentPage);
                };
                Enable(navigation);
                App.SendStart();
                Show(navigation.CurrentPage);
                navigation.SendAppearing();
            });
        }

        static readonly MethodInfo clearSubscribers = typeof(MessagingCenter).GetMethod("ClearSubscribers", BindingFlags.Static | BindingFlags.NonPublic);

        /// <summary>
        /// Ends the app as Android does when it is closed: it goes to sleep, its polling stops
        /// and its connections close, then its process and what it subscribed are gone.
        /// </summary>
        public void Stop()
        {
            MainThread.Invoke(() => App.SendSleep());
            for (int i = 0; i < 400 && MainThread.Invoke(() => App.GetIsClientRunning()); i++)
                Thread.Sleep(10);
            Thread.Sleep(100);
            MainThread.Invoke(() => clearSubscribers.Invoke(null, null));
            MainThread.Quit();
        }

        NavigationPage Navigation => (NavigationPage)App.MainPage;

        public Page CurrentPage => MainThread.Invoke(() => Navigation.CurrentPage);

        void Show(Page page)
        {
            foreach (Page other in Navigation.Navigation.NavigationStack)
            {
                if (other != page)
                    other.SendDisappearing();
            }
            Enable(page);
            page.SendAppearing();
        }

        static readonly PropertyInfo isPlatformEnabled = typeof(VisualElement).GetProperty("IsPlatformEnabled", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);

        /// <summary>
        /// Marks the page and everything on it as having a platform view, as the renderers do,
        /// and lays it out on the screen.
        /// </summary>
        void Enable(Page page)
        {
            EnableTree(page);
            page.Layout(new Rectangle(0, 0, DeviceInfo.ScreenSize.Width, DeviceInfo.ScreenSize.Height));
            ForceLayout(page);
        }

        static void EnableTree(Element element)
        {
            if (element is VisualElement visual && !visual.IsPlatformEnabled)
                isPlatformEnabled.SetValue(visual, true);
            foreach (Element child in Children(element))
                EnableTree(child);
        }

        static void ForceLayout(Element element)
        {
            if (element is Layout layout)
                layout.ForceLayout();
            foreach (Element child in Children(element))
                ForceLayout(child);
        }

        // ---------------------------------------------------------------- screen

        /// <summary>
        /// The shown page as text: what a user sees on it.
        /// </summary>
        public string Screen()
        {
            return MainThread.Invoke(() =>
            {
                var text = new StringBuilder();
                Page page = Navigation.CurrentPage;
                Enable(page);
                text.AppendFormat("== {0}: {1}{2} ==", page.GetType().Name, page.Title, Fullscreen.IsFullscreen ? " (fullscreen)" : "").AppendLine();
                Dictionary<object, string> names = Names(page);
                Describe(page, names, text);

                while (drawnToasts < Helpers.Toasts.Count)
                    text.Append("toast: ").AppendLine(Helpers.Toasts[drawnToasts++].Replace("\r\n", " / ").Replace("\n", " / "));
                while (drawnUris < Platform.OpenedUris.Count)
                    text.Append("open uri: ").AppendLine(Platform.OpenedUris[drawnUris++].ToString());
                lock (errors)
                {
                    foreach (string error in errors)
                        text.Append("error: ").AppendLine(error);
                    errors.Clear();
                }
                if (pendingAlert != null)
                    text.AppendFormat("ALERT {0}: {1} [{2}{3}]", pendingAlert.Title, pendingAlert.Message?.Replace("\n", " / "), pendingAlert.Accept, pendingAlert.Accept == null ? pendingAlert.Cancel : " | " + pendingAlert.Cancel).AppendLine();
                if (pendingSheet != null)
                    text.AppendFormat("SHEET {0}: [{1}] {2}", pendingSheet.Title, string.Join(" | ", pendingSheet.Buttons), pendingSheet.Cancel).AppendLine();
                return text.ToString();
            });
        }

        static Dictionary<object, string> Names(Element root)
        {
            var names = new Dictionary<object, string>();
            for (Type type = root.GetType(); type != null && type != typeof(Page); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly))
                {
                    if (typeof(Element).IsAssignableFrom(field.FieldType) && field.GetValue(root) is Element element && !names.ContainsKey(element))
                        names[element] = field.Name;
                }
            }
            return names;
        }

        static IEnumerable<Element> Children(Element element)
        {
            if (element is TableView table)
            {
                foreach (TableSection section in table.Root)
                {
                    foreach (Cell cell in section)
                        yield return cell;
                }
                yield break;
            }
            if (element is ViewCell viewCell)
            {
                if (viewCell.View != null)
                    yield return viewCell.View;
                yield break;
            }
            foreach (Element child in ((IElementController)element).LogicalChildren.ToArray())
                yield return child;
        }

        string ColorName(Color color)
        {
            foreach (string key in new[] { "okColor", "noAlarmColor", "errorColor", "preAlarmColor", "mainAlarmColor", "darkSecondaryBGColor", "darkPrimaryBGColor" })
            {
                if (App.Resources[key] is Color named && named == color)
                    return key.Replace("Color", "");
            }
            return color.ToHex();
        }

        void Describe(Element element, Dictionary<object, string> names, StringBuilder text)
        {
            if (element is VisualElement visual && !visual.IsVisible)
                return;
            string name = names.TryGetValue(element, out string n) ? " [" + n + "]" : "";

            switch (element)
            {
                case StatusLabel status:
                    text.AppendFormat("status{0}: {1} ({2})", name, status.Text, ColorName(((Frame)status.FindByName("frame")).BackgroundColor)).AppendLine();
                    return;
                case OverviewImage tile:
                    var info = ((CachedImage)tile.FindByName("image")).ImageInformation;
                    text.AppendFormat("tile: {0} ({1}) image {2}", ((Label)tile.FindByName("name")).Text, ColorName(((Frame)tile.FindByName("frame")).BackgroundColor), info == null ? "none" : info.OriginalWidth + "x" + info.OriginalHeight).AppendLine();
                    return;
                case BadgeIcon badge:
                    text.AppendFormat("badge{0}: {1}", name, badge.BadgeCount).AppendLine();
                    return;
                case SwipeBar bar:
                    var marks = ((StackLayout)bar.Content).Children.Select(mark => ((BoxView)mark).Color == (Color)App.Resources["secondaryAccentColorLight"] ? "●" : "○");
                    text.AppendFormat("swipe bar: {0}", string.Concat(marks)).AppendLine();
                    return;
                case LongPressContainer live:
                    var liveInfo = ((CachedImage)live.FindByName("image")).ImageInformation;
                    text.AppendFormat("image{0}: {1}", name, liveInfo == null ? "none" : liveInfo.OriginalWidth + "x" + liveInfo.OriginalHeight).AppendLine();
                    var arrows = (Grid)live.FindByName("arrowGrid");
                    if (arrows.IsVisible)
                    {
                        var lit = arrows.Children.OfType<BoxView>().Where(box => box.IsVisible).Select(box => Names(live)[box].Substring(4));
                        text.AppendFormat("arrows: {0}", string.Join(" ", lit.DefaultIfEmpty("shown"))).AppendLine();
                    }
                    return;
                case CachedImage image:
                    text.AppendFormat("image{0}: {1}", NearestName(image, names), image.ImageInformation == null ? "none" : image.ImageInformation.OriginalWidth + "x" + image.ImageInformation.OriginalHeight).AppendLine();
                    return;
                case Image icon:
                    if (icon.GestureRecognizers.Count > 0)
                        text.AppendFormat("icon{0}", name).AppendLine();
                    return;
                case Label label:
                    string labelText = label.FormattedText != null ? string.Concat(label.FormattedText.Spans.Select(span => span.Text)) : label.Text;
                    if (!string.IsNullOrEmpty(labelText))
                        text.AppendFormat("label{0}: {1}", name, labelText.Replace("\r\n", " / ").Replace("\n", " / ")).AppendLine();
                    return;
                case Entry entry:
                    text.AppendFormat("entry{0} ({1}): {2}{3}", name, entry.Placeholder, entry.Text, entry.IsReadOnly ? " (read-only)" : "").AppendLine();
                    return;
                case Button button:
                    text.AppendFormat("button{0}: {1}{2}", name, button.Text, button.IsEnabled ? "" : " (disabled)").AppendLine();
                    return;
                case Picker picker:
                    text.AppendFormat("picker{0} ({1}): {2} [{3}]", name, picker.Title, picker.SelectedItem, string.Join(" | ", picker.Items)).AppendLine();
                    return;
                case Switch toggle:
                    text.AppendFormat("switch{0}: {1}", name, toggle.IsToggled ? "on" : "off").AppendLine();
                    return;
                case ActivityIndicator indicator:
                    if (indicator.IsRunning)
                        text.AppendLine("busy");
                    return;
                case SwitchCell switchCell:
                    text.AppendFormat("switch {0}: {1}", switchCell.Text, switchCell.On ? "on" : "off").AppendLine();
                    return;
                case EntryCell entryCell:
                    text.AppendFormat("entry {0} ({1}): {2}", entryCell.Label, entryCell.Placeholder, entryCell.Text).AppendLine();
                    return;
                case TextCell textCell:
                    text.AppendFormat("cell {0}: {1}", textCell.Text, textCell.Detail).AppendLine();
                    return;
                case CustomInitEntryCell initCell:
                    Entry cellEntry = ((StackLayout)initCell.View).Children.OfType<Entry>().First();
                    text.AppendFormat("entry {0} ({1}): {2}{3}", initCell.Label, initCell.Placeholder, initCell.Text, cellEntry.IsReadOnly ? " (read-only)" : "").AppendLine();
                    return;
            }

            foreach (Element child in Children(element))
                Describe(child, names, text);
        }

        static string NearestName(Element element, Dictionary<object, string> names)
        {
            for (Element e = element; e != null; e = e.Parent)
            {
                if (names.TryGetValue(e, out string name))
                    return " [" + name + "]";
            }
            return "";
        }

        // ---------------------------------------------------------------- steps

        /// <summary>
        /// Runs one typed step; returns what it has to say, or null.
        /// </summary>
        public string Do(string line)
        {
            string[] words = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
                return null;
            string rest = words.Length > 1 ? words[1].Trim() : "";
            switch (words[0].ToLowerInvariant())
            {
                case "tap": return MainThread.Invoke(() => Tap(rest, 1));
                case "doubletap": return MainThread.Invoke(() => Tap(rest, 2));
                case "type":
                    {
                        string[] parts = rest.Split('=', 2);
                        return MainThread.Invoke(() => Type(parts[0].Trim(), parts.Length > 1 ? parts[1].Trim() : ""));
                    }
                case "complete": return MainThread.Invoke(() => Complete(rest));
                case "pick":
                    {
                        string[] parts = rest.Split('=', 2);
                        return MainThread.Invoke(() => parts.Length > 1 ? PickInPicker(parts[0].Trim(), parts[1].Trim()) : PickInSheet(rest));
                    }
                case "answer": return MainThread.Invoke(() => Answer(rest));
                case "toggle": return MainThread.Invoke(() => Toggle(rest));
                case "swipe": return MainThread.Invoke(() => Swipe(rest));
                case "drag": return MainThread.Invoke(() => { Enable(Navigation.CurrentPage); return Drag(rest); });
                case "release": return MainThread.Invoke(Release);
                case "pantap": return MainThread.Invoke(() => PanoramaTap(rest, false));
                case "pandoubletap": return MainThread.Invoke(() => PanoramaTap(rest, true));
                case "back":
                    // The value SendBackButtonPressed returns is dropped. On the root page, where
                    // nothing pops, the key does nothing here, whereas on Android an unhandled
                    // back key finishes the activity.
                    MainThread.Invoke(() => Navigation.SendBackButtonPressed());
                    return null;
                case "sleep":
                    MainThread.Invoke(() => App.SendSleep());
                    return null;
                case "resume":
                    MainThread.Invoke(() => App.SendResume());
                    return null;
                case "rotate":
                    MainThread.Invoke(() =>
                    {
                        DeviceInfo.ScreenSize = new Size(DeviceInfo.ScreenSize.Height, DeviceInfo.ScreenSize.Width);
                        Enable(Navigation.CurrentPage);
                    });
                    return null;
                case "push":
                    {
                        string[] parts = rest.Split('|', 2);
                        Firebase.Deliver(parts[0].Trim(), parts.Length > 1 ? parts[1].Trim() : "");
                        return null;
                    }
                case "token":
                    Firebase.NewToken(rest);
                    return null;
                case "notifications":
                    Firebase.NotificationsAllowed = rest != "deny";
                    return null;
                case "opennotification":
                    MainThread.Invoke(() => App.AppData.NotificationViewModel.NotificationTapped = true);
                    return null;
                case "wait":
                    Thread.Sleep((int)(double.Parse(rest, CultureInfo.InvariantCulture) * 1000));
                    return null;
                case "log":
                    lock (Helpers.Log)
                        return string.Join(Environment.NewLine, Helpers.Log.Skip(Math.Max(0, Helpers.Log.Count - 20)));
                default:
                    return "unknown step: " + words[0];
            }
        }

        IEnumerable<Element> Visible(Element element)
        {
            if (element is VisualElement visual && !visual.IsVisible)
                yield break;
            yield return element;
            foreach (Element child in Children(element))
            {
                foreach (Element e in Visible(child))
                    yield return e;
            }
        }

        /// <summary>
        /// The visible element with that field name, or else the first whose text is that text.
        /// </summary>
        Element Find(string target)
        {
            Page page = Navigation.CurrentPage;
            Dictionary<object, string> names = Names(page);
            List<Element> visible = Visible(page).ToList();
            Element named = visible.FirstOrDefault(e => names.TryGetValue(e, out string name) && name == target);
            if (named != null)
                return named;
            return visible.FirstOrDefault(e => TextOf(e) == target || (e as Entry)?.Placeholder == target)
                ?? visible.FirstOrDefault(e => TextOf(e)?.StartsWith(target, StringComparison.Ordinal) == true)
                ?? visible.FirstOrDefault(e => TextOf(e)?.Contains(target) == true);
        }

        static string TextOf(Element element)
        {
            switch (element)
            {
                case Label label:
                    return label.FormattedText != null ? string.Concat(label.FormattedText.Spans.Select(span => span.Text)) : label.Text;
                case Button button: return button.Text;
                case Entry entry: return string.IsNullOrEmpty(entry.Text) ? entry.Placeholder : entry.Text;
                case Picker picker: return picker.Title;
                case EntryCell entryCell: return entryCell.Label;
                case SwitchCell switchCell: return switchCell.Text;
                case CustomInitEntryCell initCell: return initCell.Label;
                default: return null;
            }
        }

        string Tap(string target, int taps)
        {
            Element element = Find(target);
            if (element == null)
                return "nothing to tap: " + target;
            // The tap reaches the control, a part of it that takes taps, or what holds it.
            foreach (Element e in new[] { element }.Concat(Visible(element).Skip(1).OfType<Frame>()).Concat(Ancestors(element)))
            {
                if (taps == 1 && e is Button button)
                {
                    if (!button.IsEnabled)
                        return "button disabled: " + button.Text;
                    ((IButtonController)button).SendClicked();
                    return null;
                }
                if (e is View view)
                {
                    TapGestureRecognizer tap = view.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault(t => t.NumberOfTapsRequired == taps);
                    if (tap != null)
                    {
                        tap.SendTapped(view);
                        return null;
                    }
                }
            }
            return "not tappable: " + target;
        }

        static IEnumerable<Element> Ancestors(Element element)
        {
            for (Element e = element.Parent; e != null && !(e is Page); e = e.Parent)
                yield return e;
        }

        string Type(string target, string text)
        {
            switch (Find(target))
            {
                case Entry entry:
                    // The text is set even when the entry is read-only, and in one change, so
                    // TextChanged fires once for the whole string. On Android a read-only entry
                    // takes no typing, and a keyboard changes the text key by key.
                    entry.Text = text;
                    return null;
                case EntryCell entryCell:
                    entryCell.Text = text;
                    return null;
                case CustomInitEntryCell initCell:
                    Entry cellEntry = ((StackLayout)initCell.View).Children.OfType<Entry>().First();
                    if (cellEntry.IsReadOnly)
                        return "read-only: " + target;
                    cellEntry.Text = text;
                    return null;
                default:
                    return "no entry: " + target;
            }
        }

        string Complete(string target)
        {
            if (!(Find(target) is Entry entry))
                return "no entry: " + target;
            ((IEntryController)entry).SendCompleted();
            return null;
        }

        /// <summary>
        /// Flips the switch of a cell or the switch beside a label.
        /// </summary>
        string Toggle(string target)
        {
            Element element = Find(target);
            if (element is SwitchCell switchCell)
            {
                switchCell.On = !switchCell.On;
                return null;
            }
            foreach (Element holder in Ancestors(element ?? Navigation.CurrentPage))
            {
                Switch toggle = Visible(holder).OfType<Switch>().FirstOrDefault();
                if (toggle != null)
                {
                    toggle.IsToggled = !toggle.IsToggled;
                    return null;
                }
            }
            return "no switch: " + target;
        }

        string PickInPicker(string target, string item)
        {
            if (!(Find(target) is Picker picker))
            {
                // A picker in a table cell is found by its label.
                picker = Visible(Navigation.CurrentPage).OfType<Picker>().FirstOrDefault(p => p.Title == target);
                if (picker == null)
                    return "no picker: " + target;
            }
            int index = picker.Items.IndexOf(item);
            if (index < 0)
                return "no item " + item + " in " + target;
            picker.SelectedIndex = index;
            return null;
        }

        string PickInSheet(string item)
        {
            if (pendingSheet == null)
                return "no action sheet";
            ActionSheetArguments sheet = pendingSheet;
            if (item != sheet.Cancel && item != sheet.Destruction && !sheet.Buttons.Contains(item))
                return "no button " + item;
            pendingSheet = null;
            sheet.SetResult(item == sheet.Cancel ? null : item);
            return null;
        }

        string Answer(string button)
        {
            if (pendingAlert == null)
                return "no alert";
            AlertArguments alert = pendingAlert;
            if (button != alert.Accept && button != alert.Cancel)
                return "no button " + button;
            pendingAlert = null;
            alert.SetResult(button == alert.Accept);
            return null;
        }

        /// <summary>
        /// The image view that the status page shows now.
        /// </summary>
        View ShownSwipeView(out BasePage page)
        {
            page = Navigation.CurrentPage as BasePage;
            if (page == null || page.ViewSwipes.Count == 0)
                return null;
            return page.ViewSwipes[page.CurrentSwipe];
        }

        string Swipe(string direction)
        {
            View view = ShownSwipeView(out BasePage page);
            if (view == null)
                return "nothing to swipe";
            if (!Enum.TryParse(direction, true, out SwipeDirection swipeDirection))
                return "no direction " + direction;
            SwipeGestureRecognizer swipe = view.GestureRecognizers.OfType<SwipeGestureRecognizer>().FirstOrDefault(s => s.Direction.HasFlag(swipeDirection));
            if (swipe == null)
                return "no swipe on this view";
            swipe.SendSwiped(view, swipeDirection);
            return null;
        }

        /// <summary>
        /// Touches the live image and drags to the part of it that lies in the direction, as the
        /// pan gesture reports it to the image's handler.
        /// </summary>
        string Drag(string direction)
        {
            View view = ShownSwipeView(out BasePage page);
            PanGestureRecognizer pan = view?.GestureRecognizers.OfType<PanGestureRecognizer>().FirstOrDefault();
            if (pan == null)
                return "nothing to drag";
            double fx = 0.5, fy = 0.5;
            string d = direction.ToLowerInvariant();
            if (d.Contains("left")) fx = 1.0 / 6;
            if (d.Contains("right")) fx = 5.0 / 6;
            if (d.Contains("up")) fy = 1.0 / 6;
            if (d.Contains("down")) fy = 5.0 / 6;
            var controller = (IPanGestureController)pan;
            panGesture++;
            // Each drag sends only one Started update and one Running update. On Android a moving
            // finger sends a stream of Running updates before Completed.
            controller.SendPanStarted(view, panGesture);
            controller.SendPan(view, view.X + view.Width * fx, view.Y + view.Height * fy, panGesture);
            return null;
        }

        string Release()
        {
            View view = ShownSwipeView(out BasePage page);
            PanGestureRecognizer pan = view?.GestureRecognizers.OfType<PanGestureRecognizer>().FirstOrDefault();
            if (pan == null)
                return "nothing to release";
            ((IPanGestureController)pan).SendPanCompleted(view, panGesture);
            return null;
        }

        /// <summary>
        /// A tap at x,y (0 to 1 of the view) on the panorama, as TapContainerRenderer hands it on
        /// in pixels.
        /// </summary>
        string PanoramaTap(string position, bool doubleTap)
        {
            if (!(ShownSwipeView(out BasePage page) is TapContainer container))
                return "no panorama shown";
            string[] xy = position.Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);
            float x = (float)(double.Parse(xy[0], CultureInfo.InvariantCulture) * container.Width);
            float y = (float)(double.Parse(xy[1], CultureInfo.InvariantCulture) * container.Height);
            if (doubleTap)
                container.OnDoubleTapEvent(x, y);
            else
                container.OnTapEvent(x, y);
            return null;
        }
    }
}
