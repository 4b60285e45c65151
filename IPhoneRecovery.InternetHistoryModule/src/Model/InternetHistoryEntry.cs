using System.ComponentModel;
using IPhoneRecovery.Models.Export;
using IPhoneRecovery.Util;
using System.Xml.Serialization;

namespace IPhoneRecovery.InternetHistoryModule.Model
{
    /// <summary>
    /// Класс описывающий информацию по истории поиска
    /// </summary>
    public class InternetHistoryEntry : INotifyPropertyChanged
    {
        /// <summary>
        /// Возвращает или задает значение, указывающее, выделен (выбран) ли данный элемент
        /// </summary>
        [XmlIgnore]
        private bool isChecked;

        /// <summary>
        /// Возвращает или задает значение, указывающий, была ли история восстановлена (выделена из удаленных данных).
        /// </summary>
        [XmlIgnore]
        public bool Recovered { get; set; }

        /// <summary>
        /// Возвращает или задает все посещенные URL-адреса, разделенные точкой с запятой 
        /// </summary>
        [CustomExport(OrderIndex = 1)]
        public string Url { get; set; }

        /// <summary>
        /// Возвращает или задает title 
        /// </summary>
        [CustomExport(OrderIndex = 2)]
        public string Title { get; set; }

        /// <summary>
        /// Возвращает или задает дату и время посещения
        /// </summary>
        [CustomExport(OrderIndex = 3)]
        public string LastVisitedDate { get; set; }

        /// <summary>
        /// Возвращает или задает кол-во посещений
        /// </summary>
        [CustomExport(OrderIndex = 4)]
        public int VisitCount { get; set; }

        /// <summary>
        /// Возвращает короткий вариант URL
        /// </summary>
        [XmlIgnore]
        public string UrlShort
        {
            get
            {
                if (!string.IsNullOrEmpty(Url))
                {
                    // URLs longer than 15 characters are passed through StringUtils.ClearUrl and
                    // get "..." appended. A URL of 15 characters or fewer is shown unchanged.
                    return Url.Length > 15 ? StringUtils.ClearUrl(Url) + "..." : Url;
                }

                // A null or empty Url yields an empty string, so bindings never receive null.
                return string.Empty;
            }
            set
            {
                // Assignments are discarded, so the value is always derived from Url.
                ;
            }
        }

        /// <summary>
        /// Возвращает или задает значение, указывающее, выделен (выбран) ли данный элемент
        /// </summary>
        [XmlIgnore]
        public bool IsChecked
        {
            get
            {
                return isChecked;
            }
            set
            {
                isChecked = value; 
                // Only IsChecked raises a change notification here, so a bound selection mark
                // updates when it is toggled from code.
                OnPropertyChanged("IsChecked");
            }
        }

        /// <summary>
        /// Известит клиент, когда текущее значение свойства объекта на устройстве
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Событие изменения свойства объекта
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
