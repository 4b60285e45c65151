/*
 * Declares the analytics publishing contract: one method per kind of event, most taking the text
 * or label that names the event, and some adding device details, a rating, an exception or a
 * backup result code.
 */
using System;
using System.Collections.Generic;
using IPhoneRecovery.Models;
using IPhoneRecovery.Models.ReportInfo;

namespace IPhoneRecovery.Infrastructure.Services
{
    /// <summary>
    /// Interface for interaction with Mixpanel framework.
    /// https://mixpanel.com/docs/api-references/csharp-net
    /// </summary>
    public interface IAnalyticsApi
    {
        void PublishMessageEvent(string message);
        void PublishRatingEvent(string message, int rating);
        void PublishButtonEvent(string buttonLabel);
        void PublishRecoverFromDeviceButtonEvent(string buttonLabel, IDeviceInfo deviceInfo);
        void PublishRecoverFromBackupButtonEvent(string buttonLabel, IDeviceInfo deviceInfo);
        void PublishReportInfosEvent(List<ReportInfo> reportInfos);
        void PublishSoftwareBuildInfoEvent();
        void PublishCrashReport(Exception exception);
        void PublishBackupFailedDetailInfoEvent(int resultCode, bool fixedThroughAppleMobileBackupService);
        void PublishBackupFailed(String message, Int32 errorCode, IDeviceInfo deviceInfo);
        /// <summary>
        /// Init takes no arguments and returns nothing, and the interface states no required order
        /// between it and the publish calls.
        /// </summary>
        void Init();
        bool BuyNowPressed { get; set; }
    }
}
