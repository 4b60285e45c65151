/*
 * Maps Appointment models into CalendarDTO objects for export to a server. Null text fields become
 * empty strings, and null dates become the current time formatted by DateUtils. ConvertAll wraps
 * every appointment into one CalendarsDTO, while ConvertAllChecked takes only those with IsChecked
 * set. Both go through ToDTO, so the null rules are identical for each.
 */
using IPhoneRecovery.Models.Calendar;
using IPhoneRecovery.Models.Contacts;
using IPhoneRecovery.Util;
using System;
using System.Collections.Generic;

namespace IPhoneRecovery.Infrastructure.ExportServer
{
    public class CalendarsDTOConverter
    {

        public static CalendarDTO ToDTO(Appointment appointment)
        {
            var noteDTO = new CalendarDTO();


            // A null subject, description or location becomes an empty string, so the DTO never
            // carries null text.
            if (appointment.Subject == null)
                noteDTO.Title = string.Empty;
            else
                noteDTO.Title = appointment.Subject;

            if (appointment.Description == null)
                noteDTO.Note = string.Empty;
            else
                noteDTO.Note = appointment.Description;

            if (appointment.Location == null)
                noteDTO.Location = string.Empty;
            else
                noteDTO.Location = appointment.Location;

            // A missing start or end text falls back to the moment of conversion. Start and end
            // each read DateTime.Now separately, so the two fallbacks can differ slightly.
            if (appointment.StartDateTextExport == null)
            {
                string dateTimeNow = DateUtils.DateTimeToShortStringForExportToServer(DateTime.Now);
                noteDTO.StartsDate = dateTimeNow;
            }
            else
                noteDTO.StartsDate = appointment.StartDateTextExport;

            if (appointment.EndDateTextExport == null)
            {
                string dateTimeNow = DateUtils.DateTimeToShortStringForExportToServer(DateTime.Now);
                noteDTO.EndsDate = dateTimeNow;
            }
            else
                noteDTO.EndsDate = appointment.EndDateTextExport;


            return noteDTO;
        }

        /// <summary>
        /// An empty input gives an empty item list, not null. A null list throws when it is
        /// enumerated.
        /// </summary>
        public static CalendarsDTO ConvertAll(List<Appointment> appointments)
        {
            var noteDTOs = new CalendarsDTO();
            noteDTOs.CalendarItems = new List<CalendarDTO>();
            foreach (Appointment appointment in appointments)
            {
                var noteDTO = ToDTO(appointment);
                noteDTOs.CalendarItems.Add(noteDTO);
            }

            return noteDTOs;
        }

        /// <summary>
        /// Unchecked appointments are skipped, and the kept items stay in input order.
        /// </summary>
        public static CalendarsDTO ConvertAllChecked(List<Appointment> appointments)
        {
            var noteDTOs = new CalendarsDTO();
            noteDTOs.CalendarItems = new List<CalendarDTO>();
            foreach (Appointment appointment in appointments)
            {
                if (appointment.IsChecked)
                {
                    var noteDTO = ToDTO(appointment);
                    noteDTOs.CalendarItems.Add(noteDTO);
                }
            }

            return noteDTOs;
        }
    }
}
