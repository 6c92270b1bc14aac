/*
 * Holds one serializable record with ID, Date, CallID, CustomerID and an XmlString, and keeps it
 * under change tracking. Each scalar setter ignores an equal value; otherwise it stores the value
 * and calls OnPropertyChanged, which moves the tracker to Modified and raises PropertyChanged. The
 * ChangeTracker is created lazily and subscribed to state changes, so a move to Deleted calls
 * ClearNavigationProperties, which has nothing to clear in this class. Deserialization sets
 * IsDeserializing while members are assigned and turns tracking on once they are all in place.
 */
namespace AldaTix
{
    using System;
    using System.ComponentModel;
    using System.Runtime.Serialization;
    using System.Data.Common;
    
    
    /// <summary>
    /// IsReference=true makes DataContractSerializer write each instance once and refer to it by id
    /// wherever else it appears in the same graph.
    /// </summary>
    [DataContract(IsReference=true)]
    public class CallDescriptionErr : IObjectWithChangeTracker, INotifyPropertyChanged
    {
        [DataMember()]
        public int ID
        {
            get
            {
                return this._iD;
            }
            set
            {
                if ((this._iD != value))
                {
                    // ID is the key, so once tracking is on it may change only while the object is
                    // still Added. An Unchanged or Modified object throws here, before the field
                    // is touched.
                    if ((this.ChangeTracker.ChangeTrackingEnabled && (this.ChangeTracker.State != ObjectState.Added)))
                    {
                        throw new InvalidOperationException("The property \'ID\' is part of the object\'s key and cannot be changed. Changes to k" +
                                "ey properties can only be made when the object is not being tracked or is in t" +
                                "he Added state.");
                    }
                    this._iD = value;
                    this.OnPropertyChanged("ID");
                }
            }
        }
        private int _iD;
        
        [DataMember()]
        public System.DateTime Date
        {
            get
            {
                return this._date;
            }
            set
            {
                if ((this._date != value))
                {
                    this._date = value;
                    this.OnPropertyChanged("Date");
                }
            }
        }
        private System.DateTime _date;
        
        [DataMember()]
        public int CallID
        {
            get
            {
                return this._callID;
            }
            set
            {
                if ((this._callID != value))
                {
                    this._callID = value;
                    this.OnPropertyChanged("CallID");
                }
            }
        }
        private int _callID;
        
        [DataMember()]
        public int CustomerID
        {
            get
            {
                return this._customerID;
            }
            set
            {
                if ((this._customerID != value))
                {
                    this._customerID = value;
                    this.OnPropertyChanged("CustomerID");
                }
            }
        }
        private int _customerID;
        
        [DataMember()]
        public string XmlString
        {
            get
            {
                return this._xmlString;
            }
            set
            {
                if ((this._xmlString != value))
                {
                    this._xmlString = value;
                    this.OnPropertyChanged("XmlString");
                }
            }
        }
        private string _xmlString;
        
        /// <summary>
        /// A value change moves any state other than Added and Deleted to Modified. Added stays
        /// Added, so the object is still inserted, and Deleted stays Deleted, so an edit cannot
        /// revive it.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (((this.ChangeTracker.State != ObjectState.Added) 
                        && (this.ChangeTracker.State != ObjectState.Deleted)))
            {
                this.ChangeTracker.State = ObjectState.Modified;
            }
            if ((this._propertyChanged != null))
            {
                this._propertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        
        /// <summary>
        /// Raises the event only and leaves the tracker state as it is.
        /// </summary>
        protected virtual void OnNavigationPropertyChanged(string propertyName)
        {
            if ((this._propertyChanged != null))
            {
                this._propertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        /// <summary>
        /// Declared explicitly, so handlers can be attached only through an INotifyPropertyChanged
        /// reference. They are stored on the private _propertyChanged event.
        /// </summary>
        event PropertyChangedEventHandler INotifyPropertyChanged.PropertyChanged
        {
            add
            {
                this._propertyChanged += value;
            }
            remove
            {
                this._propertyChanged -= value;
            }
        }
        private event PropertyChangedEventHandler _propertyChanged;
        
        [DataMember()]
        public ObjectChangeTracker ChangeTracker
        {
            // Created on first read and subscribed at once, so this getter never returns null and
            // the Deleted handler is wired to the tracker in use.
            get
            {
                if ((this._changeTracker == null))
                {
                    this._changeTracker = new ObjectChangeTracker();
                    this._changeTracker.ObjectStateChanging += HandleObjectStateChanging;
                }
                return _changeTracker;
            }
            set
            {
                // Unhook the old tracker first so its state changes no longer reach this object.
                if ((this._changeTracker != null))
                {
                    this._changeTracker.ObjectStateChanging -= HandleObjectStateChanging;
                }
                this._changeTracker = value;
                if ((this._changeTracker != null))
                {
                    this._changeTracker.ObjectStateChanging += HandleObjectStateChanging;
                }
            }
        }
        private ObjectChangeTracker _changeTracker;
        
        /// <summary>
        /// Runs before the tracker's state changes; only a move to Deleted reaches
        /// ClearNavigationProperties.
        /// </summary>
        private void HandleObjectStateChanging(object sender, ObjectStateChangingEventArgs e)
        {
            if ((e.NewState == ObjectState.Deleted))
            {
                this.ClearNavigationProperties();
            }
        }

        /// <summary>
        /// True between the OnDeserializing and OnDeserialized callbacks, while the serializer
        /// assigns members.
        /// </summary>
        protected bool IsDeserializing { get; private set; }
        [OnDeserializing()]
        public void OnDeserializingMethod(StreamingContext context)
        {
            IsDeserializing = true;
        }

        /// <summary>
        /// Runs after the members have been assigned, including ChangeTracker when the data carries
        /// one, so tracking is switched on for the tracker this object ends up with.
        /// </summary>
        [OnDeserialized()]
        public void OnDeserializedMethod(StreamingContext context)
        {
            IsDeserializing = false;
            ChangeTracker.ChangeTrackingEnabled = true;
        }

        /// <summary>
        /// Virtual, so a derived class can drop its links when the object is deleted; this class
        /// has none.
        /// </summary>
        protected virtual void ClearNavigationProperties()
        {
        }

        }
}
