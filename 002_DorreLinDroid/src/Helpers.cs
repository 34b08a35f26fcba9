/*
 * Android implementation of IHelpers, registered with DependencyService. Log lines go to logcat
 * under one tag with the category in brackets, and also to MainActivity's debug logging while an
 * activity exists. Dates are turned into Java dates through Unix milliseconds and formatted with
 * the device's own date and time patterns.
 */
using System;
using Android.App;
using Android.Util;
using Android.Widget;
using DorreLin.Droid;
using Xamarin.Forms;
using Application = Android.App.Application;

[assembly: Dependency(typeof(Helpers))]
namespace DorreLin.Droid
{
    /// <summary>
    /// Logging (Android log, and the debug log file while it is switched on), version, screen
    /// density, toasts and the device's date formats.
    /// </summary>
    public class Helpers : IHelpers
    {
        const string TAG = "DorreLin";

        public void Logging_WriteLine(string cat, string message)
        {
            // Example: category "Net" and message "up" give "[Net] up".
            Log.Debug(TAG, "[" + cat + "] " + message);
            // With no activity, the line reaches logcat only.
            MainActivity.Instance?.DoDebugLogging(cat, message);
        }

        public bool Logging_GetPermission()
        {
            // With no activity the answer is false, so the settings page's logging switch stays
            // off.
            return MainActivity.Instance != null && MainActivity.Instance.GetDebugLoggingPermission();
        }

        public void Logging_Device(string message)
        {
            Log.Debug(TAG, message);
        }

        public string GetVersionNumber()
        {
            var context = Application.Context;
            return context.PackageManager.GetPackageInfo(context.PackageName, 0).VersionName;
        }

        public string GetBuildNumber()
        {
            var context = Application.Context;
            return AndroidX.Core.Content.PM.PackageInfoCompat.GetLongVersionCode(context.PackageManager.GetPackageInfo(context.PackageName, 0)).ToString();
        }

        public int Metrics_ConvertDpToPixels(int dpValue)
        {
            // Example: at density 2.0, 10 dp gives 20 px; the cast drops any fraction.
            return (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, dpValue, Application.Context.Resources.DisplayMetrics);
        }

        public int Metrics_ConvertPixelsToDp(float pixelValue)
        {
            // Truncates: 25 px at density 2.0 gives 12 dp, not 12.5.
            return (int)(pixelValue / Application.Context.Resources.DisplayMetrics.Density);
        }

        public void Alerts_ShowLongAlert(string message)
        {
            // Posted to the main thread because toasts must be shown from there.
            Device.BeginInvokeOnMainThread(() => Toast.MakeText(Application.Context, message, ToastLength.Long).Show());
        }

        public void Alerts_ShowShortAlert(string message)
        {
            Device.BeginInvokeOnMainThread(() => Toast.MakeText(Application.Context, message, ToastLength.Short).Show());
        }

        public string ConvertToDeviceShortDateFormat(DateTime inputDateTime)
        {
            return Android.Text.Format.DateFormat.GetDateFormat(Application.Context).Format(ToJavaDate(inputDateTime));
        }

        public string ConvertToDeviceTimeFormat(DateTime inputDateTime)
        {
            return Android.Text.Format.DateFormat.GetTimeFormat(Application.Context).Format(ToJavaDate(inputDateTime));
        }

        public string ConvertToDeviceDateTimeFormat(DateTime inputDateTime)
        {
            // Joins the device's short date and time patterns with one space.
            return ConvertToDeviceShortDateFormat(inputDateTime) + " " + ConvertToDeviceTimeFormat(inputDateTime);
        }

        static Java.Util.Date ToJavaDate(DateTime dateTime)
        {
            // ToUniversalTime treats an Unspecified kind as local time. Example: 1970-01-01
            // 00:00:01 UTC gives 1000 ms, and the cast drops fractional milliseconds.
            return new Java.Util.Date((long)(dateTime.ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds);
        }
    }
}
