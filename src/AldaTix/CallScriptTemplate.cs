/*
 * Models a named call script template that owns CallScriptTemplateQuestion items and keeps their
 * back-references and the change tracker in step. The ID and Name setters skip equal values;
 * otherwise they store the value and call OnPropertyChanged, which marks a tracked template
 * Modified unless it is Added or Deleted. Adding or removing questions runs
 * FixupCallScriptTemplateQuestions, which sets or clears each question's CallScriptTemplate and,
 * under tracking, starts tracking the question and reports it to the tracker. A move to Deleted
 * empties the collection, and deserialization suspends the fixups and enables tracking when it
 * ends.
 */
namespace AldaTix
{
    using System;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Runtime.Serialization;
    using System.Data.Common;
    
    
    /// <summary>
    /// IsReference=true keeps the template and its questions as shared references when serialized.
    /// The KnownType entry lets the serializer resolve the question type.
    /// </summary>
    [DataContract(IsReference=true)]
    [KnownType(typeof(CallScriptTemplateQuestion))]
    public class CallScriptTemplate : IObjectWithChangeTracker, INotifyPropertyChanged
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
                    // The key may change only while tracking is off or the template is still
                    // Added.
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
        public string Name
        {
            get
            {
                return this._name;
            }
            set
            {
                // String inequality compares by value, so assigning an equal string raises no
                // event and leaves the state as it is.
                if ((this._name != value))
                {
                    this._name = value;
                    this.OnPropertyChanged("Name");
                }
            }
        }
        private string _name;
        
        [DataMember()]
        public TrackableCollection<CallScriptTemplateQuestion> CallScriptTemplateQuestions
        {
            get
            {
                // Created on first read with the fixup handler attached, so the getter never
                // returns null.
                if ((this._callScriptTemplateQuestions == null))
                {
                    this._callScriptTemplateQuestions = new TrackableCollection<CallScriptTemplateQuestion>();
                    this._callScriptTemplateQuestions.CollectionChanged += FixupCallScriptTemplateQuestions;
                }
                return this._callScriptTemplateQuestions;
            }
            set
            {
                if ((object.ReferenceEquals(this._callScriptTemplateQuestions, value) != true))
                {
                    // With tracking on, the collection instance is fixed. Questions must be added
                    // and removed through it so each one passes through the fixup.
                    if (this.ChangeTracker.ChangeTrackingEnabled)
                    {
                        throw new InvalidOperationException("Cannot set the FixupChangeTrackingCollection when ChangeTracking is enabled");
                    }
                    if ((this._callScriptTemplateQuestions != null))
                    {
                        this._callScriptTemplateQuestions.CollectionChanged -= FixupCallScriptTemplateQuestions;
                    }
                    this._callScriptTemplateQuestions = value;
                    if ((this._callScriptTemplateQuestions != null))
                    {
                        this._callScriptTemplateQuestions.CollectionChanged += FixupCallScriptTemplateQuestions;
                    }
                    this.OnNavigationPropertyChanged("CallScriptTemplateQuestions");
                }
            }
        }
        private TrackableCollection<CallScriptTemplateQuestion> _callScriptTemplateQuestions;
        
        protected virtual void OnPropertyChanged(string propertyName)
        {
            // For example, an Unchanged template whose Name changes becomes Modified, while an
            // Added one stays Added.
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
            // Created lazily and hooked, so the Deleted handler reaches ClearNavigationProperties
            // through the tracker in use.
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
                // Detaching from the old tracker stops its state changes from clearing this
                // template's questions.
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

        /// <summary>
        /// Reached after all members are assigned. From here on the fixups run and tracking is on.
        /// </summary>
        [OnDeserialized()]
        public void OnDeserializedMethod(StreamingContext context)
        {
            IsDeserializing = false;
            ChangeTracker.ChangeTrackingEnabled = true;
        }

        /// <summary>
        /// Empties the collection in place rather than replacing it, since the setter refuses a
        /// replacement while tracking is on.
        /// </summary>
        protected virtual void ClearNavigationProperties()
        {
            CallScriptTemplateQuestions.Clear();
        }

        private void FixupCallScriptTemplateQuestions(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (IsDeserializing)
            {
                return;
            }
            if ((e.NewItems != null))
            {
                foreach (CallScriptTemplateQuestion item in e.NewItems)
                {
                    // Every added question is pointed at this template, whatever it referred to
                    // before.
                    item.CallScriptTemplate = this;
                    if (ChangeTracker.ChangeTrackingEnabled)
                    {
                        // An untracked question starts tracking before the addition is reported,
                        // so the tracker records a tracked item.
                        if ((item.ChangeTracker.ChangeTrackingEnabled == false))
                        {
                            item.StartTracking();
                        }
                        ChangeTracker.RecordAdditionToCollectionProperties("CallScriptTemplateQuestions", item);
                    }
                }
            }
            if ((e.OldItems != null))
            {
                foreach (CallScriptTemplateQuestion item in e.OldItems)
                {
                    // A question that now belongs to another template keeps that link; only a
                    // reference to this template is cleared.
                    if (object.ReferenceEquals(item.CallScriptTemplate, this))
                    {
                        item.CallScriptTemplate = null;
                    }
                    if (ChangeTracker.ChangeTrackingEnabled)
                    {
                        ChangeTracker.RecordRemovalFromCollectionProperties("CallScriptTemplateQuestions", item);
                    }
                }
            }
        }
    }
}
