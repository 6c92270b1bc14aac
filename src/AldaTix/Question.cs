/*
 * Defines Question, a serializable entity with scalar fields and foreign key ids, references to a
 * CallScript, an idxQuestion and a QuestionType, and four child collections. Each setter raises
 * PropertyChanged and reports to an ObjectChangeTracker, which carries the entity's state and
 * recorded original values. Setting a reference runs a Fixup method that moves this question
 * between the parents' Questions collections and copies the parent's ID into the matching foreign
 * key. Adding or removing items in a child collection sets or clears the child's back reference.
 * While a data contract deserializer is filling the object, IsDeserializing suppresses all fixup,
 * and tracking is switched on once deserialization ends.
 */
namespace AldaTix
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Linq;
    using System.Runtime.Serialization;
    
    /// <summary>
    /// IsReference=true makes the data contract serializer write shared objects once and refer to
    /// them afterwards, so the cycles formed by parent and child references (a question inside its
    /// CallScript's Questions, an answer pointing back at its Question) serialize without endless
    /// recursion. The KnownType list names the related types that can appear in the graph.
    /// </summary>
    [DataContract(IsReference=true)]
    [KnownType(typeof(CallScript))]
    [KnownType(typeof(WarningsByQuestion))]
    [KnownType(typeof(QuestionAnswer))]
    [KnownType(typeof(CallStep))]
    [KnownType(typeof(idxQuestion))]
    [KnownType(typeof(QuestionType))]
    public class Question : IObjectWithChangeTracker, INotifyPropertyChanged
    {
        #region Primitive Properties
        /// <summary>
        /// ID is treated as the key: once tracking is enabled, it may only change while the state
        /// is Added. For a tracked Unchanged question with ID 5, setting 6 throws, while setting 5
        /// again does nothing, because the equality check runs before the guard.
        /// </summary>
        [DataMember()]
        public int ID
        {
            get { return _iD; }
            set
            {
                if (_iD != value)
                {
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
    
        /// <summary>
        /// Before the change, the old id is recorded as an original value. If a loaded CallScript
        /// has a different ID, the reference is dropped. For example, with a CallScript of ID 3
        /// attached, setting 4 nulls CallScript, which runs FixupCallScript and takes this question
        /// out of that script's Questions; the field then becomes 4. This is skipped during
        /// deserialization so a reference already read from the stream is not discarded.
        /// </summary>
        [DataMember()]
        public int CallScriptID
        {
            get { return _callScriptID; }
            set
            {
                if (_callScriptID != value)
                {
                    ChangeTracker.RecordOriginalValue("CallScriptID", _callScriptID);
                    if (!IsDeserializing)
                    {
                        if (CallScript != null && CallScript.ID != value)
                        {
                            CallScript = null;
                        }
                    }
                    _callScriptID = value;
                    OnPropertyChanged("CallScriptID");
                }
            }
        }
        private int _callScriptID;
    
        /// <summary>
        /// Unlike the foreign key ids, SetOrder records no original value; the change only reaches
        /// the tracker through OnPropertyChanged. Nullable comparison treats null and null as
        /// equal, so assigning null to a null value raises nothing.
        /// </summary>
        [DataMember()]
        public Nullable<int> SetOrder
        {
            get { return _setOrder; }
            set
            {
                if (_setOrder != value)
                {
                    _setOrder = value;
                    OnPropertyChanged("SetOrder");
                }
            }
        }
        private Nullable<int> _setOrder;
    
        /// <summary>
        /// Mirrors CallScriptID for the idxQuestion reference: records the old value, then drops a
        /// loaded idxQuestion whose ID no longer matches, unless deserializing.
        /// </summary>
        [DataMember()]
        public int ValueID
        {
            get { return _valueID; }
            set
            {
                if (_valueID != value)
                {
                    ChangeTracker.RecordOriginalValue("ValueID", _valueID);
                    if (!IsDeserializing)
                    {
                        if (idxQuestion != null && idxQuestion.ID != value)
                        {
                            idxQuestion = null;
                        }
                    }
                    _valueID = value;
                    OnPropertyChanged("ValueID");
                }
            }
        }
        private int _valueID;
    
        /// <summary>
        /// Mirrors CallScriptID for the QuestionType reference: records the old value, then drops a
        /// loaded QuestionType whose ID no longer matches, unless deserializing.
        /// </summary>
        [DataMember()]
        public int TypeID
        {
            get { return _typeID; }
            set
            {
                if (_typeID != value)
                {
                    ChangeTracker.RecordOriginalValue("TypeID", _typeID);
                    if (!IsDeserializing)
                    {
                        if (QuestionType != null && QuestionType.ID != value)
                        {
                            QuestionType = null;
                        }
                    }
                    _typeID = value;
                    OnPropertyChanged("TypeID");
                }
            }
        }
        private int _typeID;
    
        [DataMember()]
        public bool IsFirstQuestion
        {
            get { return _isFirstQuestion; }
            set
            {
                if (_isFirstQuestion != value)
                {
                    _isFirstQuestion = value;
                    OnPropertyChanged("IsFirstQuestion");
                }
            }
        }
        private bool _isFirstQuestion;
    
        [DataMember()]
        public bool IsRequired
        {
            get { return _isRequired; }
            set
            {
                if (_isRequired != value)
                {
                    _isRequired = value;
                    OnPropertyChanged("IsRequired");
                }
            }
        }
        private bool _isRequired;
    
        [DataMember()]
        public bool IsActive
        {
            get { return _isActive; }
            set
            {
                if (_isActive != value)
                {
                    _isActive = value;
                    OnPropertyChanged("IsActive");
                }
            }
        }
        private bool _isActive;
    
        [DataMember()]
        public bool IsNextQuestionEnabled
        {
            get { return _isNextQuestionEnabled; }
            set
            {
                if (_isNextQuestionEnabled != value)
                {
                    _isNextQuestionEnabled = value;
                    OnPropertyChanged("IsNextQuestionEnabled");
                }
            }
        }
        private bool _isNextQuestionEnabled;
    
        /// <summary>
        /// String inequality compares contents, so assigning an equal string held in a different
        /// instance raises no change and does not mark the entity Modified.
        /// </summary>
        [DataMember()]
        public string MoreInfo
        {
            get { return _moreInfo; }
            set
            {
                if (_moreInfo != value)
                {
                    _moreInfo = value;
                    OnPropertyChanged("MoreInfo");
                }
            }
        }
        private string _moreInfo;
    
        [DataMember()]
        public Nullable<bool> MoreInfoBefore
        {
            get { return _moreInfoBefore; }
            set
            {
                if (_moreInfoBefore != value)
                {
                    _moreInfoBefore = value;
                    OnPropertyChanged("MoreInfoBefore");
                }
            }
        }
        private Nullable<bool> _moreInfoBefore;
    
        [DataMember()]
        public string WaterMark
        {
            get { return _waterMark; }
            set
            {
                if (_waterMark != value)
                {
                    _waterMark = value;
                    OnPropertyChanged("WaterMark");
                }
            }
        }
        private string _waterMark;
    
        #endregion
        #region Navigation Properties
        /// <summary>
        /// The field is assigned before FixupCallScript runs, because the fixup reads the
        /// CallScript property to find the new parent. A reference change goes through
        /// OnNavigationPropertyChanged, which does not mark this entity Modified. The state change
        /// comes from the CallScriptID set done inside the fixup, when the ids differ.
        /// </summary>
        [DataMember()]
        public CallScript CallScript
        {
            get { return _callScript; }
            set
            {
                if (!ReferenceEquals(_callScript, value))
                {
                    var previousValue = _callScript;
                    _callScript = value;
                    FixupCallScript(previousValue);
                    OnNavigationPropertyChanged("CallScript");
                }
            }
        }
        private CallScript _callScript;
        [DataMember()]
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
        [DataMember()]
        public QuestionType QuestionType
        {
            get { return _questionType; }
            set
            {
                if (!ReferenceEquals(_questionType, value))
                {
                    var previousValue = _questionType;
                    _questionType = value;
                    FixupQuestionType(previousValue);
                    OnNavigationPropertyChanged("QuestionType");
                }
            }
        }
        private QuestionType _questionType;
        /// <summary>
        /// The getter lazily creates an empty collection and subscribes FixupQuestionAnswers, so
        /// callers never see null. Replacing the whole collection is only allowed while tracking is
        /// off. The handler is moved from the old instance to the new one, but items already in the
        /// new collection get no fixup, because no change event fires for them.
        /// </summary>
        [DataMember()]
        public TrackableCollection<QuestionAnswer> QuestionAnswers
        {
            get
            {
                if (_questionAnswers == null)
                {
                    _questionAnswers = new TrackableCollection<QuestionAnswer>();
                    _questionAnswers.CollectionChanged += FixupQuestionAnswers;
                }
                return _questionAnswers;
            }
            set
            {
                if (!ReferenceEquals(_questionAnswers, value))
                {
                    if (ChangeTracker.ChangeTrackingEnabled)
                    {
                        throw new InvalidOperationException("Cannot set the FixupChangeTrackingCollection when ChangeTracking is enabled");
                    }
                    if (_questionAnswers != null)
                    {
                        _questionAnswers.CollectionChanged -= FixupQuestionAnswers;
                    }
                    _questionAnswers = value;
                    if (_questionAnswers != null)
                    {
                        _questionAnswers.CollectionChanged += FixupQuestionAnswers;
                    }
                    OnNavigationPropertyChanged("QuestionAnswers");
                }
            }
        }
        private TrackableCollection<QuestionAnswer> _questionAnswers;
        /// <summary>
        /// Same pattern as QuestionAnswers, except that the handler sets each answer's NextQuestion
        /// rather than its Question. A QuestionAnswer can therefore belong to one question's
        /// QuestionAnswers and to another question's NextQuestionAnswers.
        /// </summary>
        [DataMember()]
        public TrackableCollection<QuestionAnswer> NextQuestionAnswers
        {
            get
            {
                if (_nextQuestionAnswers == null)
                {
                    _nextQuestionAnswers = new TrackableCollection<QuestionAnswer>();
                    _nextQuestionAnswers.CollectionChanged += FixupNextQuestionAnswers;
                }
                return _nextQuestionAnswers;
            }
            set
            {
                if (!ReferenceEquals(_nextQuestionAnswers, value))
                {
                    if (ChangeTracker.ChangeTrackingEnabled)
                    {
                        throw new InvalidOperationException("Cannot set the FixupChangeTrackingCollection when ChangeTracking is enabled");
                    }
                    if (_nextQuestionAnswers != null)
                    {
                        _nextQuestionAnswers.CollectionChanged -= FixupNextQuestionAnswers;
                    }
                    _nextQuestionAnswers = value;
                    if (_nextQuestionAnswers != null)
                    {
                        _nextQuestionAnswers.CollectionChanged += FixupNextQuestionAnswers;
                    }
                    OnNavigationPropertyChanged("NextQuestionAnswers");
                }
            }
        }
        private TrackableCollection<QuestionAnswer> _nextQuestionAnswers;
        /// <summary>
        /// Lazily created and handler-wired like QuestionAnswers; items get their Question set
        /// through FixupWarningsByQuestions.
        /// </summary>
        [DataMember()]
        public TrackableCollection<WarningsByQuestion> WarningsByQuestions
        {
            get
            {
                if (_warningsByQuestions == null)
                {
                    _warningsByQuestions = new TrackableCollection<WarningsByQuestion>();
                    _warningsByQuestions.CollectionChanged += FixupWarningsByQuestions;
                }
                return _warningsByQuestions;
            }
            set
            {
                if (!ReferenceEquals(_warningsByQuestions, value))
                {
                    if (ChangeTracker.ChangeTrackingEnabled)
                    {
                        throw new InvalidOperationException("Cannot set the FixupChangeTrackingCollection when ChangeTracking is enabled");
                    }
                    if (_warningsByQuestions != null)
                    {
                        _warningsByQuestions.CollectionChanged -= FixupWarningsByQuestions;
                    }
                    _warningsByQuestions = value;
                    if (_warningsByQuestions != null)
                    {
                        _warningsByQuestions.CollectionChanged += FixupWarningsByQuestions;
                    }
                    OnNavigationPropertyChanged("WarningsByQuestions");
                }
            }
        }
        private TrackableCollection<WarningsByQuestion> _warningsByQuestions;
        /// <summary>
        /// Lazily created and handler-wired like QuestionAnswers; items get their Question set
        /// through FixupCallSteps.
        /// </summary>
        [DataMember()]
        public TrackableCollection<CallStep> CallSteps
        {
            get
            {
                if (_callSteps == null)
                {
                    _callSteps = new TrackableCollection<CallStep>();
                    _callSteps.CollectionChanged += FixupCallSteps;
                }
                return _callSteps;
            }
            set
            {
                if (!ReferenceEquals(_callSteps, value))
                {
                    if (ChangeTracker.ChangeTrackingEnabled)
                    {
                        throw new InvalidOperationException("Cannot set the FixupChangeTrackingCollection when ChangeTracking is enabled");
                    }
                    if (_callSteps != null)
                    {
                        _callSteps.CollectionChanged -= FixupCallSteps;
                    }
                    _callSteps = value;
                    if (_callSteps != null)
                    {
                        _callSteps.CollectionChanged += FixupCallSteps;
                    }
                    OnNavigationPropertyChanged("CallSteps");
                }
            }
        }
        private TrackableCollection<CallStep> _callSteps;

        #endregion

        #region ChangeTracking

        #region INotifyPropertyChanged
        /// <summary>
        /// Moves the tracker to Modified for any scalar change, except when the state is Added or
        /// Deleted. An Added question stays Added so it is still inserted, and a Deleted one stays
        /// Deleted. The ChangeTracker getter creates a tracker on first use, so this never
        /// dereferences null.
        /// </summary>
        protected virtual void OnPropertyChanged(String propertyName)
        {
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
            if (_propertyChanged != null)
            {
                _propertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    
        /// <summary>
        /// Implemented explicitly over a private delegate, so handlers can only subscribe through
        /// an INotifyPropertyChanged reference.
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

        event PropertyChangedEventHandler _propertyChanged;
        #endregion
    
        #region IObjectWithChangeTracker
        /// <summary>
        /// The tracker is a data member, so its state and recorded values travel with the object.
        /// The getter creates one lazily. The setter moves the HandleObjectStateChanging
        /// subscription to the new tracker, so the deletion hook always follows whichever tracker
        /// is attached.
        /// </summary>
        [DataMember()]
        public ObjectChangeTracker ChangeTracker
        {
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
    
        /// <summary>
        /// When the tracker moves to Deleted, all references and collections are cleared, so the
        /// deleted question is detached from its parents and children.
        /// </summary>
        private void HandleObjectStateChanging(object sender, ObjectStateChangingEventArgs e)
        {
            if (e.NewState == ObjectState.Deleted)
            {
                ClearNavigationProperties();
            }
        }
        #endregion
    
        #region Serialization & Deserialization
        /// <summary>
        /// Runs before any data member is read; the flag makes every setter and Fixup method skip
        /// relationship work while members arrive in serializer order.
        /// </summary>
        [OnDeserializing()]
        public void OnDeserializingMethod(StreamingContext context)
        {
            IsDeserializing = true;
        }

        /// <summary>
        /// Runs after all members are filled. Tracking is turned on here, so changes made after
        /// deserialization are recorded, and the ID key guard and the collection setter guards take
        /// effect.
        /// </summary>
        [OnDeserialized()]
        public void OnDeserializedMethod(StreamingContext context)
        {
            IsDeserializing = false;
            ChangeTracker.ChangeTrackingEnabled = true;
        }
    
        protected bool IsDeserializing { get; private set; }
        #endregion
    
        #region ClearNavigationProperties
        /// <summary>
        /// Setting each reference to null runs its fixup, which removes this question from that
        /// parent's Questions. The collections are reached through their getters, so any that were
        /// never touched are created empty before being cleared.
        /// </summary>
        protected virtual void ClearNavigationProperties()
        {
            CallScript = null;
            idxQuestion = null;
            QuestionType = null;
            QuestionAnswers.Clear();
            NextQuestionAnswers.Clear();
            WarningsByQuestions.Clear();
            CallSteps.Clear();
        }
        #endregion

        #endregion

        #region Association Fixup
    
        /// <summary>
        /// Keeps both sides of the CallScript link and the CallScriptID in step. While
        /// deserializing it returns at once. Otherwise it first removes this question from the
        /// previous script's Questions, then adds it to the new one, with Contains checks so it is
        /// never added twice. It then copies the script's ID into CallScriptID. Because the ids
        /// then match, the CallScriptID setter does not null the reference it was called for.
        /// </summary>
        private void FixupCallScript(CallScript previousValue)
        {
            if (IsDeserializing)
            {
                return;
            }
    
            if (previousValue != null && previousValue.Questions.Contains(this))
            {
                previousValue.Questions.Remove(this);
            }
    
            if (CallScript != null)
            {
                if (!CallScript.Questions.Contains(this))
                {
                    CallScript.Questions.Add(this);
                }
                if (CallScriptID != CallScript.ID) 
                {
                    CallScriptID = CallScript.ID;
                }
            }
            // If the recorded original equals the new reference, the change has been undone and
            // the entry is removed. For example, going from script A to B records A; going back
            // from B to A finds A and removes it. Otherwise the previous reference is recorded. A
            // newly attached script that is not yet tracking is started, so its own later changes
            // are recorded too.
            if (ChangeTracker.ChangeTrackingEnabled)
            {
                if (ChangeTracker.OriginalValues.ContainsKey("CallScript") 
                    && (ChangeTracker.OriginalValues["CallScript"] == CallScript))
                {
                    ChangeTracker.OriginalValues.Remove("CallScript");
                }
                else
                {
                    ChangeTracker.RecordOriginalValue("CallScript", previousValue);
                }
                if (CallScript != null && !CallScript.ChangeTracker.ChangeTrackingEnabled)
                {
                    CallScript.StartTracking();
                }
            }
        }
    
        /// <summary>
        /// Same steps as FixupCallScript, applied to idxQuestion, its Questions collection and
        /// ValueID. This includes skipping during deserialization, removing from the old parent,
        /// adding to the new one without duplicates, syncing the id, and recording or cancelling
        /// the original value.
        /// </summary>
        private void FixupidxQuestion(idxQuestion previousValue)
        {
            if (IsDeserializing)
            {
                return;
            }
    
            if (previousValue != null && previousValue.Questions.Contains(this))
            {
                previousValue.Questions.Remove(this);
            }
    
            if (idxQuestion != null)
            {
                if (!idxQuestion.Questions.Contains(this))
                {
                    idxQuestion.Questions.Add(this);
                }
                if (ValueID != idxQuestion.ID) 
                {
                    ValueID = idxQuestion.ID;
                }
            }
            if (ChangeTracker.ChangeTrackingEnabled)
            {
                if (ChangeTracker.OriginalValues.ContainsKey("idxQuestion") 
                    && (ChangeTracker.OriginalValues["idxQuestion"] == idxQuestion))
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
        /// Same steps as FixupCallScript, applied to QuestionType, its Questions collection and
        /// TypeID, with the original value stored under the key "QuestionType".
        /// </summary>
        private void FixupQuestionType(QuestionType previousValue)
        {
            if (IsDeserializing)
            {
                return;
            }
    
            if (previousValue != null && previousValue.Questions.Contains(this))
            {
                previousValue.Questions.Remove(this);
            }
    
            if (QuestionType != null)
            {
                if (!QuestionType.Questions.Contains(this))
                {
                    QuestionType.Questions.Add(this);
                }
                if (TypeID != QuestionType.ID) 
                {
                    TypeID = QuestionType.ID;
                }
            }
            if (ChangeTracker.ChangeTrackingEnabled)
            {
                if (ChangeTracker.OriginalValues.ContainsKey("QuestionType") 
                    && (ChangeTracker.OriginalValues["QuestionType"] == QuestionType))
                {
                    ChangeTracker.OriginalValues.Remove("QuestionType");
                }
                else
                {
                    ChangeTracker.RecordOriginalValue("QuestionType", previousValue);
                }
                if (QuestionType != null && !QuestionType.ChangeTracker.ChangeTrackingEnabled)
                {
                    QuestionType.StartTracking();
                }
            }
        }
    
        /// <summary>
        /// Keeps each answer's Question reference matched to membership in this collection. Added
        /// answers are pointed at this question and, while tracking, start tracking themselves and
        /// are recorded as additions. For removed answers, the back reference is cleared only if it
        /// still points here, so an answer already moved to another question keeps its new parent.
        /// The removal is recorded either way.
        /// </summary>
        private void FixupQuestionAnswers(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (IsDeserializing)
            {
                return;
            }
            if (e.NewItems != null)
            {
                foreach (QuestionAnswer item in e.NewItems)
                {
                    item.Question = this;
                    if (ChangeTracker.ChangeTrackingEnabled)
                    {
                        if (!item.ChangeTracker.ChangeTrackingEnabled)
                        {
                            item.StartTracking();
                        }
                        ChangeTracker.RecordAdditionToCollectionProperties("QuestionAnswers", item);
                    }
                }
            }
            if (e.OldItems != null)
            {
                foreach (QuestionAnswer item in e.OldItems)
                {
                    if (ReferenceEquals(item.Question, this))
                    {
                        item.Question = null;
                    }
                    if (ChangeTracker.ChangeTrackingEnabled)
                    {
                        ChangeTracker.RecordRemovalFromCollectionProperties("QuestionAnswers", item);
                    }
                }
            }
        }
    
        /// <summary>
        /// Same as FixupQuestionAnswers, but drives QuestionAnswer.NextQuestion and records under
        /// "NextQuestionAnswers". Membership here says which answers lead to this question, not
        /// which answers belong to it.
        /// </summary>
        private void FixupNextQuestionAnswers(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (IsDeserializing)
            {
                return;
            }
            if (e.NewItems != null)
            {
                foreach (QuestionAnswer item in e.NewItems)
                {
                    item.NextQuestion = this;
                    if (ChangeTracker.ChangeTrackingEnabled)
                    {
                        if (!item.ChangeTracker.ChangeTrackingEnabled)
                        {
                            item.StartTracking();
                        }
                        ChangeTracker.RecordAdditionToCollectionProperties("NextQuestionAnswers", item);
                    }
                }
            }
            if (e.OldItems != null)
            {
                foreach (QuestionAnswer item in e.OldItems)
                {
                    if (ReferenceEquals(item.NextQuestion, this))
                    {
                        item.NextQuestion = null;
                    }
                    if (ChangeTracker.ChangeTrackingEnabled)
                    {
                        ChangeTracker.RecordRemovalFromCollectionProperties("NextQuestionAnswers", item);
                    }
                }
            }
        }
    
        /// <summary>
        /// Same add and remove handling as FixupQuestionAnswers for WarningsByQuestion items: it
        /// sets or conditionally clears their Question, starts tracking them and records the change
        /// under "WarningsByQuestions".
        /// </summary>
        private void FixupWarningsByQuestions(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (IsDeserializing)
            {
                return;
            }
            if (e.NewItems != null)
            {
                foreach (WarningsByQuestion item in e.NewItems)
                {
                    item.Question = this;
                    if (ChangeTracker.ChangeTrackingEnabled)
                    {
                        if (!item.ChangeTracker.ChangeTrackingEnabled)
                        {
                            item.StartTracking();
                        }
                        ChangeTracker.RecordAdditionToCollectionProperties("WarningsByQuestions", item);
                    }
                }
            }
            if (e.OldItems != null)
            {
                foreach (WarningsByQuestion item in e.OldItems)
                {
                    if (ReferenceEquals(item.Question, this))
                    {
                        item.Question = null;
                    }
                    if (ChangeTracker.ChangeTrackingEnabled)
                    {
                        ChangeTracker.RecordRemovalFromCollectionProperties("WarningsByQuestions", item);
                    }
                }
            }
        }
    
        /// <summary>
        /// Same add and remove handling as FixupQuestionAnswers for CallStep items: it sets or
        /// conditionally clears their Question, starts tracking them and records the change under
        /// "CallSteps".
        /// </summary>
        private void FixupCallSteps(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (IsDeserializing)
            {
                return;
            }
            if (e.NewItems != null)
            {
                foreach (CallStep item in e.NewItems)
                {
                    item.Question = this;
                    if (ChangeTracker.ChangeTrackingEnabled)
                    {
                        if (!item.ChangeTracker.ChangeTrackingEnabled)
                        {
                            item.StartTracking();
                        }
                        ChangeTracker.RecordAdditionToCollectionProperties("CallSteps", item);
                    }
                }
            }
            if (e.OldItems != null)
            {
                foreach (CallStep item in e.OldItems)
                {
                    if (ReferenceEquals(item.Question, this))
                    {
                        item.Question = null;
                    }
                    if (ChangeTracker.ChangeTrackingEnabled)
                    {
                        ChangeTracker.RecordRemovalFromCollectionProperties("CallSteps", item);
                    }
                }
            }
        }

        #endregion
    }
}
