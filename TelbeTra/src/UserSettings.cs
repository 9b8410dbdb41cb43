/*
 * Groups settings under a PropertyName and a display Name, holding the rows as an
 * ObservableCollection of SettingsItem. Each of the three setters raises PropertyChanged only when
 * the new value differs from the old one.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace TelbeTra
{
    public class UserSettings : INotifyPropertyChanged
    {
        string _PropertyName;
        /// <summary>
        /// Gets or sets the Property Name.
        /// </summary>
        public string PropertyName
        {
            get
            {
                return _PropertyName;
            }
            set
            {
                // Strings compare by value, so setting identical text skips the notification.
                if (_PropertyName == value)
                {
                    return;
                }
                _PropertyName = value;
                this.OnPropertyChanged("PropertyName");
            }
        }

        string _Name;
        /// <summary>
        /// Gets or sets the Name.
        /// </summary>
        public string Name
        {
            get
            {
                return _Name;
            }
            set
            {
                if (_Name == value)
                {
                    return;
                }
                _Name = value;
                this.OnPropertyChanged("Name");
            }
        }

        /// <summary>
        /// Starts as null. Nothing in this class creates the collection, so readers must allow for
        /// null until it is assigned.
        /// </summary>
        ObservableCollection<SettingsItem> _SettingsItems;
        /// <summary>
        /// Gets or sets the SettingsItems.
        /// </summary>
        public ObservableCollection<SettingsItem> SettingsItems
        {
            get
            {
                return _SettingsItems;
            }
            set
            {
                // This is a reference comparison, so assigning the same collection again is
                // ignored. Adding or removing items raises no PropertyChanged here, because the
                // collection raises its own CollectionChanged events.
                if (_SettingsItems == value)
                {
                    return;
                }
                _SettingsItems = value;
                this.OnPropertyChanged("SettingsItems");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Notifies subscribers of a change by property name. With no subscribers the call has no
        /// effect.
        /// </summary>
        public void OnPropertyChanged (string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged (this, new PropertyChangedEventArgs (propertyName));
            }
        }
    }
}
