/*
 * Maps CallHistory records into CallHistoryDTO objects for server export and collects them into a
 * CallHistoriesDTO. ConvertAll takes every record, while ConvertAllChecked takes only the checked
 * ones. ToDTO fills name, phone, date, type and duration. It substitutes empty strings for missing
 * text and the current time for a missing or unparsable date.
 */
using IPhoneRecovery.Models.CallHistory;
using IPhoneRecovery.Models.Contacts;
using IPhoneRecovery.Util;
using System;
using System.Collections.Generic;

namespace IPhoneRecovery.Infrastructure.ExportServer
{
    public class CallHistoriesDTOConverter
    {

        public static CallHistoryDTO ToDTO(CallHistory callHistory)
        {
            var callHistoryDTO = new CallHistoryDTO();

            // Without a contact, Name is left unset rather than set to an empty string, unlike
            // Phone below.
            if (callHistory.Contact != null)
            {
                if (callHistory.Contact.FullName == null)
                    callHistoryDTO.Name = string.Empty;
                else
                    callHistoryDTO.Name = callHistory.Contact.FullName;
            }
            
            if (callHistory.Address == null)
                callHistoryDTO.Phone = string.Empty;
            else
                callHistoryDTO.Phone = callHistory.Address;

            // Convert.ToDateTime parses with the current culture. A string it cannot read, such as
            // "garbage", throws, and the catch replaces it with the export-formatted current time.
            // One bad date therefore never stops the export.
            try
            {
                if (string.IsNullOrEmpty(callHistory.Date))
                {
                    string dateTimeNow = DateUtils.DateTimeToShortStringForExportToServer(DateTime.Now);
                    callHistoryDTO.Date = dateTimeNow;
                }
                else
                {
                    var tmpDate = Convert.ToDateTime(callHistory.Date);
                    string dateTmp = DateUtils.DateTimeToShortStringForExportToServer(tmpDate);
                    callHistoryDTO.Date = dateTmp;
                }
            }
            catch (Exception)
            {
                string dateTimeNow = DateUtils.DateTimeToShortStringForExportToServer(DateTime.Now);
                callHistoryDTO.Date = dateTimeNow;
            }


            // Type and duration are copied as-is from the record's export-ready properties, with
            // no null substitution here.
            callHistoryDTO.Type = callHistory.ExportFlagStatusValidated;
            callHistoryDTO.Duration = callHistory.ExportDurationLabelValidated;

            return callHistoryDTO;
        }

        public static CallHistoriesDTO ConvertAll(List<CallHistory> callHistory)
        {
            var callHistoriesDTO = new CallHistoriesDTO();
            callHistoriesDTO.CallHistory = new List<CallHistoryDTO>();
            foreach (CallHistory callHistoryItem in callHistory)
            {
                var callHistoryDTO = ToDTO(callHistoryItem);
                callHistoriesDTO.CallHistory.Add(callHistoryDTO);
            }

            return callHistoriesDTO;
        }

        /// <summary>
        /// Unchecked records are skipped, and the kept ones stay in input order.
        /// </summary>
        public static CallHistoriesDTO ConvertAllChecked(List<CallHistory> callHistory)
        {
            var callHistoriesDTO = new CallHistoriesDTO();
            callHistoriesDTO.CallHistory = new List<CallHistoryDTO>();
            foreach (CallHistory callHistoryItem in callHistory)
            {
                if (callHistoryItem.IsChecked)
                {
                    var callHistoryDTO = ToDTO(callHistoryItem);
                    callHistoriesDTO.CallHistory.Add(callHistoryDTO);
                }
            }

            return callHistoriesDTO;
        }

    }
}
