/*
 * Represents one question in a call-script template, holding scalar values, a reference to its
 * CallScriptTemplate, a reference to an idxQuestion, and the collection of
 * CallScriptTemplateAnswer entries that belong to it. TemplateID and QuestionValue are the integer
 * keys behind the two single references. Fixup methods keep each key, its reference and the
 * inverse collection on the other object in agreement. The answers collection works from the other
 * side: adding or removing an item sets or clears that item's CallScriptTemplateQuestion, whose
 * own fixup then updates the item's QuestionID. All edits go through the lazily created
 * ChangeTracker, which also records collection additions and removals. Deserialization turns fixup
 * off until it finishes and then enables tracking.
 */
namespace AldaTix
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Runtime.Serialization;
    
    /// <summary>
    /// IsReference preserves object identity, so the template, questions and answers, which all
    /// point at each other, serialize without endless cycles.
    /// </summary>
    [DataContract(IsReference=true)]
    [KnownType(typeof(CallScriptTemplateAnswer))]
    [KnownType(typeof(CallScriptTemplate))]
    [KnownType(typeof(idxQuestion))]
    public class CallScriptTemplateQuestion : IObjectWithChangeTracker, INotifyPropertyChanged
    {
        #region Primitive Properties
    
        [DataMember]
        public int ID
        {
            get { return _iD; }
            set
            {
                if (_iD != value)
                {
                    // While tracking is on, the key may change only in the Added state, so a
                    // loaded question keeps its ID.
                    if (ChangeTracker.ChangeTrackingEnabled && ChangeTracker.State != ObjectState.Added)
                    {
                        throw new InvalidOperationException("The property 'ID' is part of the object's key and cannot be changed. Changes to key properties can only be made when the object is not being tracked or is in the Added state.");
                    }
                    _iD = value;
                    OnPropertyChanged("ID");
                }
            }
        }
        private int _iD;
    
        [DataMember]
        public int TemplateID
        {
            get { return _templateID; }
            set
            {
                if (_templateID != value)
                {
                    // The pre-edit TemplateID goes to the tracker before it changes, even during
                    // deserialization.
                    ChangeTracker.RecordOriginalValue("TemplateID", _templateID);
                    // Skipped while deserializing, so reading the key from the stream cannot drop
                    // a template reference that was already read.
                    if (!IsDeserializing)
                    {
                        // Example: with template 3 attached, setting TemplateID to 5 nulls
                        // CallScriptTemplate, and FixupCallScriptTemplate removes this question
                        // from template 3's CallScriptTemplateQuestions.
                        if (CallScriptTemplate != null && CallScriptTemplate.ID != value)
                        {
                            CallScriptTemplate = null;
                        }
                    }
                    _templateID = value;
                    OnPropertyChanged("TemplateID");
                }
            }
        }
        private int _templateID;
    
        [DataMember]
        public int QuestionType
        {
            get { return _questionType; }
            set
            {
                // Has no matching reference, so there is no fixup here; no original value is
                // recorded for it, and the change only marks the entity Modified and raises
                // PropertyChanged.
                if (_questionType != value)
                {
                    _questionType = value;
                    OnPropertyChanged("QuestionType");
                }
            }
        }
        private int _questionType;
    
        [DataMember]
        public int QuestionValue
        {
            get { return _questionValue; }
            set
            {
                if (_questionValue != value)
                {
                    // Like TemplateID, but for the idxQuestion reference: a mismatching value
                    // detaches it.
                    ChangeTracker.RecordOriginalValue("QuestionValue", _questionValue);
                    if (!IsDeserializing)
                    {
                        if (idxQuestion != null && idxQuestion.ID != value)
                        {
                            idxQuestion = null;
                        }
                    }
                    _questionValue = value;
                    OnPropertyChanged("QuestionValue");
                }
            }
        }
        private int _questionValue;

        #endregion

        #region Navigation Properties
    
        [DataMember]
        public CallScriptTemplate CallScriptTemplate
        {
            get { return _callScriptTemplate; }
            set
            {
                // Assigning the same instance again does nothing; a new instance is stored first
                // and then fixed up with the old one as its argument.
                if (!ReferenceEquals(_callScriptTemplate, value))
                {
                    var previousValue = _callScriptTemplate;
                    _callScriptTemplate = value;
                    FixupCallScriptTemplate(previousValue);
                    OnNavigationPropertyChanged("CallScriptTemplate");
                }
            }
        }
        private CallScriptTemplate _callScriptTemplate;
    
        [DataMember]
        public TrackableCollection<CallScriptTemplateAnswer> CallScriptTemplateAnswers
        {
            get
            {
                // Created on first read and hooked to FixupCallScriptTemplateAnswers, so every
                // later add or remove on it runs fixup.
                if (_callScriptTemplateAnswers == null)
                {
                    _callScriptTemplateAnswers = new TrackableCollection<CallScriptTemplateAnswer>();
                    _callScriptTemplateAnswers.CollectionChanged += FixupCallScriptTemplateAnswers;
                }
                return _callScriptTemplateAnswers;
            }
            set
            {
                if (!ReferenceEquals(_callScriptTemplateAnswers, value))
                {
                    // The whole collection may be replaced only while tracking is off, such as
                    // during deserialization before OnDeserialized turns tracking on.
                    if (ChangeTracker.ChangeTrackingEnabled)
                    {
                        throw new InvalidOperationException("Cannot set the FixupChangeTrackingCollection when ChangeTracking is enabled");
                    }
                    // The handler moves to the new collection; replacing the collection raises no
                    // CollectionChanged, so items already in the new collection get no fixup from
                    // the swap.
                    if (_callScriptTemplateAnswers != null)
                    {
                        _callScriptTemplateAnswers.CollectionChanged -= FixupCallScriptTemplateAnswers;
                    }
                    _callScriptTemplateAnswers = value;
                    if (_callScriptTemplateAnswers != null)
                    {
                        _callScriptTemplateAnswers.CollectionChanged += FixupCallScriptTemplateAnswers;
                    }
                    OnNavigationPropertyChanged("CallScriptTemplateAnswers");
                }
            }
        }
        private TrackableCollection<CallScriptTemplateAnswer> _callScriptTemplateAnswers;
    
        [DataMember]
        public idxQuestion idxQuestion
        {
            get { return _idxQuestion; }
            set
            {
                if (!ReferenceEquals(_idxQuestion, value))
                {
                    var previousValue = _idxQuestion;
                    _idxQuestion = value;
                    FixupidxQuestion(previousValue);
                    OnNavigationPropertyChanged("idxQuestion");
                }
            }
        }
        private idxQuestion _idxQuestion;

        #endregion

        #region ChangeTracking
    
        protected virtual void OnPropertyChanged(String propertyName)
        {
            // Added and Deleted states survive scalar edits; every other state becomes Modified.
            if (ChangeTracker.State != ObjectState.Added && ChangeTracker.State != ObjectState.Deleted)
            {
                ChangeTracker.State = ObjectState.Modified;
            }
            if (_propertyChanged != null)
            {
                _propertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    
        protected virtual void OnNavigationPropertyChanged(String propertyName)
        {
            // Reference changes only notify listeners; the tracker sees them through the original
            // values recorded in fixup.
            if (_propertyChanged != null)
            {
                _propertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    
        /// <summary>
        /// Explicit implementation: listeners subscribe through the INotifyPropertyChanged
        /// interface.
        /// </summary>
        event PropertyChangedEventHandler INotifyPropertyChanged.PropertyChanged
        {
            add
            {
                _propertyChanged += value;
            }
            remove
            {
                _propertyChanged -= value;
            }
        }
        private event PropertyChangedEventHandler _propertyChanged;
    
        [DataMember]
        public ObjectChangeTracker ChangeTracker
        {
            // Never returns null; a new tracker is created on first read and wired to
            // HandleObjectStateChanging.
            get
            {
                if (_changeTracker == null)
                {
                    _changeTracker = new ObjectChangeTracker();
                    _changeTracker.ObjectStateChanging += HandleObjectStateChanging;
                }
                return _changeTracker;
            }
            set
            {
                // The state handler follows the tracker being installed; null is accepted and
                // replaced by a fresh tracker on the next read.
                if(_changeTracker != null)
                {
                    _changeTracker.ObjectStateChanging -= HandleObjectStateChanging;
                }
                _changeTracker = value;
                if(_changeTracker != null)
                {
                    _changeTracker.ObjectStateChanging += HandleObjectStateChanging;
                }
            }
        }
        private ObjectChangeTracker _changeTracker;
        
        private void HandleObjectStateChanging(object sender, ObjectStateChangingEventArgs e)
        {
            // On becoming Deleted the question detaches from its template and idxQuestion and
            // empties its answers collection.
            if (e.NewState == ObjectState.Deleted)
            {
                ClearNavigationProperties();
            }
        }

        #endregion

        #region Association Fixup
    
        /// <summary>
        /// Keeps the template's CallScriptTemplateQuestions collection and TemplateID in agreement
        /// with the CallScriptTemplate reference.
        /// </summary>
        private void FixupCallScriptTemplate(CallScriptTemplate previousValue)
        {
            if (IsDeserializing)
            {
                return;
            }
    
            // Contains checks prevent duplicates and stop the template's own collection fixup from
            // adding this question twice.
            if (previousValue != null && previousValue.CallScriptTemplateQuestions.Contains(this))
            {
                previousValue.CallScriptTemplateQuestions.Remove(this);
            }
    
            if (CallScriptTemplate != null)
            {
                if (!CallScriptTemplate.CallScriptTemplateQuestions.Contains(this))
                {
                    CallScriptTemplate.CallScriptTemplateQuestions.Add(this);
                }
                // Example: attaching template 4 while TemplateID is 0 sets TemplateID to 4; the
                // TemplateID setter then finds the IDs equal and keeps the reference.
                if (TemplateID != CallScriptTemplate.ID)
                {
                    TemplateID = CallScriptTemplate.ID;
                }
            }
    
            if (ChangeTracker.ChangeTrackingEnabled)
            {
                // Returning to the recorded original removes the entry as an undone change; any
                // other move records the previous template.
                if (ChangeTracker.OriginalValues.ContainsKey("CallScriptTemplate")
                    && ChangeTracker.OriginalValues["CallScriptTemplate"] == CallScriptTemplate)
                {
                    ChangeTracker.OriginalValues.Remove("CallScriptTemplate");
                }
                else
                {
                    ChangeTracker.RecordOriginalValue("CallScriptTemplate", previousValue);
                }
                // A template attached to a tracked question starts tracking too.
                if (CallScriptTemplate != null && !CallScriptTemplate.ChangeTracker.ChangeTrackingEnabled)
                {
                    CallScriptTemplate.StartTracking();
                }
            }
        }
    
        /// <summary>
        /// Same steps as FixupCallScriptTemplate, applied to idxQuestion, its
        /// CallScriptTemplateQuestions collection and the QuestionValue key.
        /// </summary>
        private void FixupidxQuestion(idxQuestion previousValue)
        {
            if (IsDeserializing)
            {
                return;
            }
    
            if (previousValue != null && previousValue.CallScriptTemplateQuestions.Contains(this))
            {
                previousValue.CallScriptTemplateQuestions.Remove(this);
            }
    
            if (idxQuestion != null)
            {
                if (!idxQuestion.CallScriptTemplateQuestions.Contains(this))
                {
                    idxQuestion.CallScriptTemplateQuestions.Add(this);
                }
                if (QuestionValue != idxQuestion.ID)
                {
                    QuestionValue = idxQuestion.ID;
                }
            }
    
            if (ChangeTracker.ChangeTrackingEnabled)
            {
                if (ChangeTracker.OriginalValues.ContainsKey("idxQuestion")
                    && ChangeTracker.OriginalValues["idxQuestion"] == idxQuestion)
                {
                    ChangeTracker.OriginalValues.Remove("idxQuestion");
                }
                else
                {
                    ChangeTracker.RecordOriginalValue("idxQuestion", previousValue);
                }
                if (idxQuestion != null && !idxQuestion.ChangeTracker.ChangeTrackingEnabled)
                {
                    idxQuestion.StartTracking();
                }
            }
        }
    
        /// <summary>
        /// Runs on each change to CallScriptTemplateAnswers and pushes it onto the answers' own
        /// references.
        /// </summary>
        private void FixupCallScriptTemplateAnswers(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (IsDeserializing)
            {
                return;
            }
    
            if (e.NewItems != null)
            {
                foreach (CallScriptTemplateAnswer item in e.NewItems)
                {
                    // This runs the answer's fixup, which removes it from any earlier question's
                    // collection, finds it already here so it is not added twice, and sets its
                    // QuestionID to this question's ID.
                    item.CallScriptTemplateQuestion = this;
                    if (ChangeTracker.ChangeTrackingEnabled)
                    {
                        if (!item.ChangeTracker.ChangeTrackingEnabled)
                        {
                            // An added answer starts tracking before the addition is recorded, so
                            // its later edits are tracked as well.
                            item.StartTracking();
                        }
                        ChangeTracker.RecordAdditionToCollectionProperties("CallScriptTemplateAnswers", item);
                    }
                }
            }
    
            if (e.OldItems != null)
            {
                foreach (CallScriptTemplateAnswer item in e.OldItems)
                {
                    // The reference is cleared only if it still points here; an answer moved to
                    // another question has already left this collection through its own fixup, and
                    // its new reference is kept.
                    if (ReferenceEquals(item.CallScriptTemplateQuestion, this))
                    {
                        item.CallScriptTemplateQuestion = null;
                    }
                    if (ChangeTracker.ChangeTrackingEnabled)
                    {
                        // Removals are recorded even when the answer now belongs to another
                        // question.
                        ChangeTracker.RecordRemovalFromCollectionProperties("CallScriptTemplateAnswers", item);
                    }
                }
            }
        }

        #endregion

        #region Deserialization Methods
    
        /// <summary>
        /// Set before members are read, so setters and fixup do nothing while related objects are
        /// still being built.
        /// </summary>
        [OnDeserializing]
        public void OnDeserializingMethod(StreamingContext context)
        {
            IsDeserializing = true;
        }
    
        [OnDeserialized]
        public void OnDeserializedMethod(StreamingContext context)
        {
            IsDeserializing = false;
            // After this, the answers collection can no longer be replaced, the ID is locked
            // outside the Added state, and reference changes record original values.
            ChangeTracker.ChangeTrackingEnabled = true;
        }
    
        protected bool IsDeserializing { get; private set; }

        #endregion

        #region Methods
    
        /// <summary>
        /// Clears the template reference, then the answers collection, then the idxQuestion
        /// reference. The two reference assignments run their fixups, and removals from the
        /// collection go through FixupCallScriptTemplateAnswers.
        /// </summary>
        protected virtual void ClearNavigationProperties()
        {
            CallScriptTemplate = null;
            CallScriptTemplateAnswers.Clear();
            idxQuestion = null;
        }

        #endregion
    }
}
