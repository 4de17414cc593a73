/*
 * Groups service appointments under one date for data binding. Date raises change notification
 * through SetProperty, the item list is created on first read, and the date label and a
 * twelve-item preview are derived from them.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Serialization;
using CrmField.Win8App.Common;

namespace CrmField.Win8App.Data
{
    [DataContract]
    public class ActivityDataGroup : BindableBase
    {
        private DateTime? _date = null;
        private ObservableCollection<ServiceAppointment> _items;

        public ActivityDataGroup(DateTime date)
        {
            _date = date;
        }

        [DataMember]
        public DateTime? Date
        {
            get { return _date; }
            set { SetProperty(ref _date, value); }
        }

        [DataMember]
        public ObservableCollection<ServiceAppointment> Items
        {
            get
            {
                // Created on first read so Items is never null; with no setter, callers fill this
                // one instance.
                if (_items == null)
                {
                    _items = new ObservableCollection<ServiceAppointment>();
                }
                return _items;
            }
        }

        [IgnoreDataMember]
        public string FormatedDate
        {
            // Uses culture names and days without a leading zero, for example "Tuesday 5 Mar"; a
            // null Date gives an empty string.
            get { return Date != null ? Date.Value.ToString("dddd d MMM") : string.Empty; }
        }

        [IgnoreDataMember]
        public ObservableCollection<ServiceAppointment> TopItems
        {
            // Builds a new copy on every read: 7 items give 7, 20 give the first 12; this class
            // raises no notification for it.
            get { return new ObservableCollection<ServiceAppointment>(Items.Take(Items.Count >= 12 ? 12 : Items.Count)); }
        }
    }
}
