/*
 * Holds one setting entry for display and editing. Name, Description, Value and Unit call
 * OnPropertyChanged whenever they are given a different string. Question, InputType, Placeholder
 * and Choices are plain properties that notify no one. The Save delegate takes a SystemModel and a
 * string and returns a string, and it is stored but never invoked in this class.
 */
using System;
using System.ComponentModel;
using Acr.UserDialogs;

namespace TelbeTra
{
    using TelbeTra.Model;

	public class SettingsItem : INotifyPropertyChanged
    {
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
                // String equality is used here, so assigning the same text (or null again) returns
                // early and raises no event. The Description, Value and Unit setters follow the
                // same pattern.
                if (_Name == value)
                {
                    return;
                }
                _Name = value;
                this.OnPropertyChanged("Name");
            }
        }

        string _Description;
        /// <summary>
        /// Gets or sets the Description.
        /// </summary>
        public string Description
        {
            get
            {
                return _Description;
            }
            set
            {
                if (_Description == value)
                {
                    return;
                }
                _Description = value;
                this.OnPropertyChanged("Description");
            }
        }

        string _Value;
        /// <summary>
        /// Gets or sets the Value.
        /// </summary>
        public string Value
        {
            get
            {
                return _Value;
            }
            set
            {
                if (_Value == value)
                {
                    return;
                }
                _Value = value;
                this.OnPropertyChanged("Value");
            }
        }
        /// <summary>
        /// Question, InputType and Placeholder are auto-properties, so changing them after binding
        /// raises no PropertyChanged notification.
        /// </summary>
        public string Question { get; set; }
        public InputType InputType { get; set; }
        public string Placeholder { get; set; }
        string _Unit;
        /// <summary>
        /// Gets or sets the Unit.
        /// </summary>
        public string Unit
        {
            get
            {
                return _Unit;
            }
            set
            {
                if (_Unit == value)
                {
                    return;
                }
                _Unit = value;
                this.OnPropertyChanged("Unit");
            }
        }

        /// <summary>
        /// Choices does not notify either. Replacing the array or changing its elements is not
        /// reported to listeners.
        /// </summary>
        public string[] Choices { get; set; }

        /// <summary>
/// Callback, that does the actual saving.
/// </summary>
        public Func<SystemModel, string, string> Save;

        public SettingsItem()
        {
            // Value starts as the text "Edit". The setter runs here, but no handler can be
            // subscribed yet, so no event is raised.
            Value = "Edit";
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged with the given name and does nothing when nothing is subscribed.
        /// The name must match the property's name exactly for listeners to refresh the right
        /// property.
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
