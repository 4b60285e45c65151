/*
 * Implements the analytics interface by turning each event into one log line through the injected
 * logger. Each public method builds a text of properties and passes it, with an event name, to the
 * private Publish, which writes it at Info category and Low priority. Device details come from
 * Describe, which accepts a null device. Apart from the injected services, the only state is
 * BuyNowPressed, which button events set.
 */
using System;
using System.Collections.Generic;
using IPhoneRecovery.ApplicationSettings.Common;
using IPhoneRecovery.Models;
using IPhoneRecovery.Models.ReportInfo;
using Microsoft.Practices.Composite.Logging;

namespace IPhoneRecovery.Infrastructure.Services
{
    /// <summary>
    /// Analytics events of the program. The analytics service is not reached from this build:
    /// each event is written to the log instead of being sent.
    /// </summary>
    public class MixPanelAnalyticsApi : IAnalyticsApi
    {
        private readonly ILoggerFacade logger;
        private readonly IApplicationSettings applicationSettings;

        public MixPanelAnalyticsApi(ILoggerFacade logger, IApplicationSettings applicationSettings)
        {
            this.logger = logger;
            this.applicationSettings = applicationSettings;
        }

        public bool BuyNowPressed { get; set; }

        public void Init()
        {
            // Logs only whether a token is configured, never its value; a null or empty token
            // reads "not set".
            Publish("Init", "token " + (string.IsNullOrEmpty(applicationSettings.AnalyticsToken) ? "not set" : "set"));
        }

        public void PublishMessageEvent(string message)
        {
            Publish("Message", message);
        }

        public void PublishRatingEvent(string message, int rating)
        {
            Publish("Rating", message + ", rating " + rating);
        }

        /// <summary>
        /// A "Buy now - ..." button also sets BuyNowPressed.
        /// </summary>
        public void PublishButtonEvent(string buttonLabel)
        {
            // The null check keeps StartsWith from throwing on a null label. The match is
            // case-sensitive, so "buy now" does not set the flag. Nothing here resets
            // BuyNowPressed, so once true it stays true.
            if (buttonLabel != null && buttonLabel.StartsWith("Buy now"))
                BuyNowPressed = true;
            Publish("Button", buttonLabel);
        }

        public void PublishRecoverFromDeviceButtonEvent(string buttonLabel, IDeviceInfo deviceInfo)
        {
            Publish("Recover from device", buttonLabel + ", " + Describe(deviceInfo));
        }

        public void PublishRecoverFromBackupButtonEvent(string buttonLabel, IDeviceInfo deviceInfo)
        {
            Publish("Recover from backup", buttonLabel + ", " + Describe(deviceInfo));
        }

        public void PublishReportInfosEvent(List<ReportInfo> reportInfos)
        {
            // Writes one log line per report entry; an empty list logs nothing.
            foreach (ReportInfo reportInfo in reportInfos)
                Publish("Report", reportInfo.ModuleName + ": retrieved " + reportInfo.RetrievedCount + ", recovered " + reportInfo.RecoveredCount);
        }

        public void PublishSoftwareBuildInfoEvent()
        {
            Publish("Software build", applicationSettings.Version + ", " + applicationSettings.AppBuildType + ", " + applicationSettings.AppProductType + ", " + applicationSettings.LicenseMode);
        }

        public void PublishCrashReport(Exception exception)
        {
            // A null exception logs the event with empty properties, because concatenating null
            // adds nothing to the string.
            Publish("Crash report", exception == null ? null : exception.ToString());
        }

        public void PublishBackupFailedDetailInfoEvent(int resultCode, bool fixedThroughAppleMobileBackupService)
        {
            Publish("Backup failed detail", "result " + resultCode + ", fixed through Apple mobile backup service " + fixedThroughAppleMobileBackupService);
        }

        public void PublishBackupFailed(string message, int errorCode, IDeviceInfo deviceInfo)
        {
            Publish("Backup failed", message + ", error " + errorCode + ", " + Describe(deviceInfo));
        }

        private static string Describe(IDeviceInfo deviceInfo)
        {
            // A null device gives "no device"; otherwise the text is the product type, then "iOS",
            // then the product version.
            return deviceInfo == null ? "no device" : deviceInfo.ProductType + " iOS " + deviceInfo.ProductVersion;
        }

        private void Publish(string eventName, string properties)
        {
            // All events share one category and priority, so only the bracketed event name tells
            // them apart in the log.
            logger.Log("Analytics event [" + eventName + "] " + properties, Category.Info, Priority.Low);
        }
    }
}
