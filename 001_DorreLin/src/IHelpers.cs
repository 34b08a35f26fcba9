/*
 * Platform helper contract that DorreLinClient resolves through DependencyService. It covers
 * categorised logging, version and build strings, dp and pixel conversion, short and long alerts,
 * and dates formatted for the device.
 */
using System;

namespace DorreLin
{
    public interface IHelpers
    {
        void Logging_WriteLine(string cat, string message);
        bool Logging_GetPermission();
        void Logging_Device(string message);
        string GetVersionNumber();
        string GetBuildNumber();
        int Metrics_ConvertDpToPixels(int dpValue);
        int Metrics_ConvertPixelsToDp(float pixelValue);
        void Alerts_ShowLongAlert(string message);
        void Alerts_ShowShortAlert(string message);
        string ConvertToDeviceShortDateFormat(DateTime inputDateTime);
        string ConvertToDeviceTimeFormat(DateTime inputDateTime);
        string ConvertToDeviceDateTimeFormat(DateTime inputDateTime);
    }
}
