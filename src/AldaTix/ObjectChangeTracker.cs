namespace AldaTix
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Runtime.Serialization;

    #region ChangeTracker Pattern

    /// <summary>
    /// Values are separate bits, so states can be combined and tested with bit masks.
    /// </summary>
    [Flags]
    public enum ObjectState
    {
        Unchanged = 1,
        Added = 2,
        Modified = 4,
        Deleted = 8
    }

    public interface IObjectWithChangeTracker
    {
        ObjectChangeTracker ChangeTracker { get; }
    }

    public class ObjectStateChangingEventArgs : EventArgs
    {
        public ObjectState NewState { get; set; }
    }

    /// <summary>
    /// Holds an entity's state, the original values of the properties changed while tracking and
    /// the objects added to or removed from its collections. It travels with the entity as a data
    /// member, so all of it crosses a service boundary.
    /// </summary>
    [DataContract(IsReference = true)]
    public class ObjectChangeTracker
    {
        private ObjectState _objectState = ObjectState.Added;
        private bool _changeTrackingEnabled;
        private Dictionary<string, object> _originalValues;
        private Dictionary<string, List<object>> _objectsAddedToCollectionProperties;
        private Dictionary<string, List<object>> _objectsRemovedFromCollectionProperties;
        private bool _ownerDeserializing;

        public event EventHandler<ObjectStateChangingEventArgs> ObjectStateChanging;

        /// <summary>
        /// The event is raised before the new state is stored, so an entity going Deleted clears
        /// its links first.
        /// </summary>
        [DataMember]
        public ObjectState State
        {
            get { return _objectState; }
            set
            {
                // The owner's members read after this tracker must not move the state it came with.
                if (_ownerDeserializing)
                {
                    return;
                }
                if (ObjectStateChanging != null)
                {
                    ObjectStateChanging(this, new ObjectStateChangingEventArgs { NewState = value });
                }
                _objectState = value;
            }
        }

        /// <summary>
        /// Not a data member: each entity turns it on again once it is deserialized.
        /// </summary>
        public bool ChangeTrackingEnabled
        {
            get { return _changeTrackingEnabled; }
            set
            {
                _changeTrackingEnabled = value;
                _ownerDeserializing = false;
            }
        }

        /// <summary>
        /// From here until the owner turns tracking on in its own OnDeserialized, its remaining
        /// members are being read, and their setters would otherwise mark it Modified.
        /// </summary>
        [OnDeserialized]
        public void OnDeserializedMethod(StreamingContext context)
        {
            _ownerDeserializing = true;
        }

        [DataMember]
        public Dictionary<string, object> OriginalValues
        {
            get
            {
                if (_originalValues == null)
                {
                    _originalValues = new Dictionary<string, object>();
                }
                return _originalValues;
            }
            set { _originalValues = value; }
        }

        [DataMember]
        public Dictionary<string, List<object>> ObjectsAddedToCollectionProperties
        {
            get
            {
                if (_objectsAddedToCollectionProperties == null)
                {
                    _objectsAddedToCollectionProperties = new Dictionary<string, List<object>>();
                }
                return _objectsAddedToCollectionProperties;
            }
            set { _objectsAddedToCollectionProperties = value; }
        }

        [DataMember]
        public Dictionary<string, List<object>> ObjectsRemovedFromCollectionProperties
        {
            get
            {
                if (_objectsRemovedFromCollectionProperties == null)
                {
                    _objectsRemovedFromCollectionProperties = new Dictionary<string, List<object>>();
                }
                return _objectsRemovedFromCollectionProperties;
            }
            set { _objectsRemovedFromCollectionProperties = value; }
        }

        /// <summary>
        /// Only the first value is kept, so it stays the one from before all changes. An Added
        /// object has no original values.
        /// </summary>
        public void RecordOriginalValue(string propertyName, object value)
        {
            if (_changeTrackingEnabled && _objectState != ObjectState.Added)
            {
                if (!OriginalValues.ContainsKey(propertyName))
                {
                    OriginalValues[propertyName] = value;
                }
            }
        }

        /// <summary>
        /// Adding back an object recorded as removed cancels that record instead.
        /// </summary>
        public void RecordAdditionToCollectionProperties(string propertyName, object value)
        {
            if (_changeTrackingEnabled)
            {
                Record(ObjectsRemovedFromCollectionProperties, ObjectsAddedToCollectionProperties, propertyName, value);
            }
        }

        /// <summary>
        /// Removing an object recorded as added cancels that record instead.
        /// </summary>
        public void RecordRemovalFromCollectionProperties(string propertyName, object value)
        {
            if (_changeTrackingEnabled)
            {
                Record(ObjectsAddedToCollectionProperties, ObjectsRemovedFromCollectionProperties, propertyName, value);
            }
        }

        private static void Record(Dictionary<string, List<object>> opposite, Dictionary<string, List<object>> records, string propertyName, object value)
        {
            List<object> objects;
            if (opposite.TryGetValue(propertyName, out objects) && objects.Remove(value))
            {
                if (objects.Count == 0)
                {
                    opposite.Remove(propertyName);
                }
                return;
            }
            if (!records.TryGetValue(propertyName, out objects))
            {
                objects = new List<object>();
                records.Add(propertyName, objects);
            }
            if (!objects.Contains(value))
            {
                objects.Add(value);
            }
        }
    }

    /// <summary>
    /// Clear raises a removal for each item, not a Reset, so the owner's fixup detaches every one.
    /// </summary>
    public class TrackableCollection<T> : ObservableCollection<T>
    {
        protected override void ClearItems()
        {
            new List<T>(this).ForEach(t => Remove(t));
        }
    }

    public static class ObjectWithChangeTrackerExtensions
    {
        public static void StartTracking(this IObjectWithChangeTracker trackingItem)
        {
            trackingItem.ChangeTracker.ChangeTrackingEnabled = true;
        }
    }

    #endregion


    #region Complex Types

    public interface INotifyComplexPropertyChanging
    {
        event EventHandler ComplexPropertyChanging;
    }

    #endregion
}
