/*
 * Models a call script that belongs to one Sheet through Form and FormID and owns Questions and
 * CallSteps, keeping both ends of each link in step under change tracking. Setting Form runs
 * FixupForm, which moves the script between sheets' CallScripts, copies the sheet's ID into FormID
 * and records the prior sheet with the tracker. Setting FormID to an ID that does not match the
 * loaded Form drops Form. Adding to or removing from either collection runs a handler that sets or
 * clears the child's CallScript and reports the change to the tracker. All fixups return early
 * while IsDeserializing is true, and a move to Deleted clears every link.
 */
namespace AldaTix
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Linq;
    using System.Runtime.Serialization;
    using System.Data.Common;
    
    
    /// <summary>
    /// IsReference=true lets the serializer keep the cycle between a script, its sheet and its
    /// children as shared references. The KnownType entries name the related types it may meet in
    /// the graph.
    /// </summary>
    [DataContract(IsReference=true)]
    [KnownType(typeof(Sheet))]
    [KnownType(typeof(CallStep))]
    [KnownType(typeof(Question))]
    public class CallScript : IObjectWithChangeTracker, INotifyPropertyChanged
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
                    // ID may change only when tracking is off or the script is still Added.
                    // Otherwise this throws before the field changes.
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
        public int FormID
        {
            get
            {
                return this._formID;
            }
            set
            {
                if ((this._formID != value))
                {
                    // The old FormID is passed to the tracker before the field is overwritten.
                    this.ChangeTracker.RecordOriginalValue("FormID", this._formID);
                    // Keeps the key and the navigation in agreement. With Form.ID 5 and FormID set
                    // to 7, Form becomes null, which runs FixupForm and removes this script from
                    // that sheet's CallScripts, and only then is _formID set to 7. A matching ID,
                    // or any value during deserialization, leaves Form alone.
                    if (((this.IsDeserializing == false) 
                                && (this.Form != null))
                                && (this.Form.ID != value))
                    {
                        this.Form = null;
                    }
                    this._formID = value;
                    this.OnPropertyChanged("FormID");
                }
            }
        }
        private int _formID;
        
        [DataMember()]
        public bool IsActive
        {
            get
            {
                return this._isActive;
            }
            set
            {
                if ((this._isActive != value))
                {
                    this._isActive = value;
                    this.OnPropertyChanged("IsActive");
                }
            }
        }
        private bool _isActive;
        
        [DataMember()]
        public System.DateTime Created
        {
            get
            {
                return this._created;
            }
            set
            {
                if ((this._created != value))
                {
                    this._created = value;
                    this.OnPropertyChanged("Created");
                }
            }
        }
        private System.DateTime _created;
        
        [DataMember()]
        public Sheet Form
        {
            get
            {
                return _form;
            }
            set
            {
                // Compared by reference, so assigning the same Sheet again does nothing, while a
                // different Sheet with equal values still counts as a change.
                if ((object.ReferenceEquals(_form, value) != true))
                {
                    Sheet previousValue = this._form;
                    this._form = value;
                    // previousValue is captured before the field changes because FixupForm needs
                    // the old sheet to detach from it.
                    this.FixupForm(previousValue);
                    // This step leaves the state alone. A tracked script becomes Modified only
                    // through the FormID assignment in FixupForm, and only if the ID differs.
                    this.OnNavigationPropertyChanged("Form");
                }
            }
        }
        private Sheet _form;
        
        [DataMember()]
        public TrackableCollection<Question> Questions
        {
            get
            {
                // Created lazily with FixupQuestions attached, so items added to the returned
                // collection get their back-reference set.
                if ((this._questions == null))
                {
                    this._questions = new TrackableCollection<Question>();
                    this._questions.CollectionChanged += FixupQuestions;
                }
                return this._questions;
            }
            set
            {
                if ((object.ReferenceEquals(this._questions, value) != true))
                {
                    // The whole collection can be swapped only while tracking is off. With
                    // tracking on, changes must go through Add and Remove so the handler sees each
                    // item.
                    if (this.ChangeTracker.ChangeTrackingEnabled)
                    {
                        throw new InvalidOperationException("Cannot set the FixupChangeTrackingCollection when ChangeTracking is enabled");
                    }
                    // The handler moves from the old collection to the new one, so edits to a
                    // discarded collection no longer touch this script.
                    if ((this._questions != null))
                    {
                        this._questions.CollectionChanged -= FixupQuestions;
                    }
                    this._questions = value;
                    if ((this._questions != null))
                    {
                        this._questions.CollectionChanged += FixupQuestions;
                    }
                    this.OnNavigationPropertyChanged("Questions");
                }
            }
        }
        private TrackableCollection<Question> _questions;
        
        [DataMember()]
        public TrackableCollection<CallStep> CallSteps
        {
            get
            {
                // Created lazily in the same way as Questions, with FixupCallSteps attached.
                if ((this._callSteps == null))
                {
                    this._callSteps = new TrackableCollection<CallStep>();
                    this._callSteps.CollectionChanged += FixupCallSteps;
                }
                return this._callSteps;
            }
            set
            {
                if ((object.ReferenceEquals(this._callSteps, value) != true))
                {
                    // As with Questions, swapping the collection is refused while tracking is on.
                    if (this.ChangeTracker.ChangeTrackingEnabled)
                    {
                        throw new InvalidOperationException("Cannot set the FixupChangeTrackingCollection when ChangeTracking is enabled");
                    }
                    if ((this._callSteps != null))
                    {
                        this._callSteps.CollectionChanged -= FixupCallSteps;
                    }
                    this._callSteps = value;
                    if ((this._callSteps != null))
                    {
                        this._callSteps.CollectionChanged += FixupCallSteps;
                    }
                    this.OnNavigationPropertyChanged("CallSteps");
                }
            }
        }
        private TrackableCollection<CallStep> _callSteps;
        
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
        
        protected virtual void OnNavigationPropertyChanged(string propertyName)
        {
            if ((this._propertyChanged != null))
            {
                this._propertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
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
        
        private void HandleObjectStateChanging(object sender, ObjectStateChangingEventArgs e)
        {
            if ((e.NewState == ObjectState.Deleted))
            {
                this.ClearNavigationProperties();
            }
        }

        protected bool IsDeserializing { get; private set; }
        [OnDeserializing()]
        public void OnDeserializingMethod(StreamingContext context)
        {
            IsDeserializing = true;
        }

        [OnDeserialized()]
        public void OnDeserializedMethod(StreamingContext context)
        {
            IsDeserializing = false;
            ChangeTracker.ChangeTrackingEnabled = true;
        }

        /// <summary>
        /// Runs when the tracker moves to Deleted. Setting Form to null goes through FixupForm and
        /// removes this script from its sheet, and then both child collections are emptied in
        /// place.
        /// </summary>
        protected virtual void ClearNavigationProperties()
        {
            Form = null;
            Questions.Clear();
            CallSteps.Clear();
        }

        private void FixupForm(Sheet previousValue)
        {
            // While deserializing, links arrive as serialized and must not be rewritten or
            // reported as changes.
            if (IsDeserializing)
            {
                return;
            }
            // The Contains checks skip removing the script from a sheet that does not list it,
            // and stop it being added to a sheet twice.
            if ((previousValue != null)
                        && previousValue.CallScripts.Contains(this))
            {
                previousValue.CallScripts.Remove(this);
            }
            if ((this.Form != null))
            {
                if ((this.Form.CallScripts.Contains(this) != true))
                {
                    this.Form.CallScripts.Add(this);
                }
                // Assigning through the property rather than the field runs the FormID setter.
                // Because Form.ID now equals the value, Form is kept and only the key is updated.
                this.FormID = this.Form.ID;
            }
            if (ChangeTracker.ChangeTrackingEnabled)
            {
                // If the tracker already holds a Form entry equal to the new Form, the script has
                // been set back, so the entry is removed. For example, with original sheet A,
                // changing to B finds no entry and passes A to RecordOriginalValue; changing back
                // to A then finds A and removes it.
                if ((ChangeTracker.OriginalValues.ContainsKey("Form")
                            && (ChangeTracker.OriginalValues["Form"] == Form)))
                {
                    ChangeTracker.OriginalValues.Remove("Form");
                }
                else
                {
                    ChangeTracker.RecordOriginalValue("Form", previousValue);
                }
                // A newly linked sheet that is not yet tracking has StartTracking called, so it
                // joins tracking along with this script.
                if (((Form != null) 
                            && (Form.ChangeTracker.ChangeTrackingEnabled == false)))
                {
                    Form.StartTracking();
                }
            }
        }

        /// <summary>
        /// Runs on each change to Questions and handles added and removed items from the same
        /// event. Each item is cast to Question, so an item of any other type throws
        /// InvalidCastException.
        /// </summary>
        private void FixupQuestions(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (IsDeserializing)
            {
                return;
            }
            if ((e.NewItems != null))
            {
                foreach (Question item in e.NewItems)
                {
                    item.CallScript = this;
                    // Under tracking, an untracked child is started first and then reported as
                    // added to Questions.
                    if (ChangeTracker.ChangeTrackingEnabled)
                    {
                        if ((item.ChangeTracker.ChangeTrackingEnabled == false))
                        {
                            item.StartTracking();
                        }
                        ChangeTracker.RecordAdditionToCollectionProperties("Questions", item);
                    }
                }
            }
            if ((e.OldItems != null))
            {
                foreach (Question item in e.OldItems)
                {
                    // The back-reference is cleared only if it still names this script, so a
                    // question already moved to another script keeps its new parent.
                    if (object.ReferenceEquals(item.CallScript, this))
                    {
                        item.CallScript = null;
                    }
                    if (ChangeTracker.ChangeTrackingEnabled)
                    {
                        ChangeTracker.RecordRemovalFromCollectionProperties("Questions", item);
                    }
                }
            }
        }
        
        /// <summary>
        /// Mirrors FixupQuestions for CallSteps. Added steps point back at this script and, under
        /// tracking, are started and reported. Removed steps lose the reference only if it still
        /// names this script.
        /// </summary>
        private void FixupCallSteps(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (IsDeserializing)
            {
                return;
            }
            if ((e.NewItems != null))
            {
                foreach (CallStep item in e.NewItems)
                {
                    item.CallScript = this;
                    if (ChangeTracker.ChangeTrackingEnabled)
                    {
                        if ((item.ChangeTracker.ChangeTrackingEnabled == false))
                        {
                            item.StartTracking();
                        }
                        ChangeTracker.RecordAdditionToCollectionProperties("CallSteps", item);
                    }
                }
            }
            if ((e.OldItems != null))
            {
                foreach (CallStep item in e.OldItems)
                {
                    if (object.ReferenceEquals(item.CallScript, this))
                    {
                        item.CallScript = null;
                    }
                    if (ChangeTracker.ChangeTrackingEnabled)
                    {
                        ChangeTracker.RecordRemovalFromCollectionProperties("CallSteps", item);
                    }
                }
            }
        }
    }
}
