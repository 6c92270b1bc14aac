/*
 * Represents one answer entry that ties a call-script template question to an idxAnswer. It keeps
 * the integer keys QuestionID and AnswerValue in step with the CallScriptTemplateQuestion and
 * idxAnswer references. Assigning a reference removes this answer from the old object's
 * CallScriptTemplateAnswers collection, adds it to the new one's, and copies the new object's ID
 * into the key. Assigning a key that differs from the referenced object's ID drops that reference.
 * Every edit goes through ChangeTracker: scalar edits mark the entity Modified, and reference
 * edits record or cancel an original value. While data-contract deserialization runs,
 * IsDeserializing turns fixup off, and tracking is switched on once it ends.
 */
namespace AldaTix
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Runtime.Serialization;
    
    /// <summary>
    /// IsReference keeps object identity in the serialized graph, so the cycle from answer to
    /// question to its answers collection and back is written once per object; KnownType lets the
    /// serializer resolve the navigation types.
    /// </summary>
    [DataContract(IsReference=true)]
    [KnownType(typeof(CallScriptTemplateQuestion))]
    [KnownType(typeof(idxAnswer))]
    public class CallScriptTemplateAnswer : IObjectWithChangeTracker, INotifyPropertyChanged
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
                    // Once tracking is on, the key can change only while the entity is still
                    // Added, so an entity that already existed keeps the key it was loaded with.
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
        public int QuestionID
        {
            get { return _questionID; }
            set
            {
                if (_questionID != value)
                {
                    // The old value is handed to the tracker before it is overwritten, and this
                    // happens even while deserializing.
                    ChangeTracker.RecordOriginalValue("QuestionID", _questionID);
                    // Skipped during deserialization so that reading the key from the stream never
                    // discards a reference that was already read.
                    if (!IsDeserializing)
                    {
                        // Example: while question 7 is attached, setting QuestionID to 9 nulls the
                        // reference, and its fixup removes this answer from question 7's
                        // CallScriptTemplateAnswers.
                        if (CallScriptTemplateQuestion != null && CallScriptTemplateQuestion.ID != value)
                        {
                            CallScriptTemplateQuestion = null;
                        }
                    }
                    _questionID = value;
                    OnPropertyChanged("QuestionID");
                }
            }
        }
        private int _questionID;
    
        [DataMember]
        public int AnswerValue
        {
            get { return _answerValue; }
            set
            {
                if (_answerValue != value)
                {
                    ChangeTracker.RecordOriginalValue("AnswerValue", _answerValue);
                    if (!IsDeserializing)
                    {
                        // Same rule as QuestionID: a key that no longer matches the attached
                        // idxAnswer detaches it.
                        if (idxAnswer != null && idxAnswer.ID != value)
                        {
                            idxAnswer = null;
                        }
                    }
                    _answerValue = value;
                    OnPropertyChanged("AnswerValue");
                }
            }
        }
        private int _answerValue;

        #endregion

        #region Navigation Properties
    
        [DataMember]
        public CallScriptTemplateQuestion CallScriptTemplateQuestion
        {
            get { return _callScriptTemplateQuestion; }
            set
            {
                // Compared by reference, so assigning the same instance again runs no fixup and
                // raises no event.
                if (!ReferenceEquals(_callScriptTemplateQuestion, value))
                {
                    var previousValue = _callScriptTemplateQuestion;
                    _callScriptTemplateQuestion = value;
                    // The field is assigned before fixup, so fixup reads the new object through
                    // the property and gets the old one as its argument.
                    FixupCallScriptTemplateQuestion(previousValue);
                    OnNavigationPropertyChanged("CallScriptTemplateQuestion");
                }
            }
        }
        private CallScriptTemplateQuestion _callScriptTemplateQuestion;
    
        [DataMember]
        public idxAnswer idxAnswer
        {
            get { return _idxAnswer; }
            set
            {
                if (!ReferenceEquals(_idxAnswer, value))
                {
                    var previousValue = _idxAnswer;
                    _idxAnswer = value;
                    FixupidxAnswer(previousValue);
                    OnNavigationPropertyChanged("idxAnswer");
                }
            }
        }
        private idxAnswer _idxAnswer;

        #endregion

        #region ChangeTracking
    
        /// <summary>
        /// Added and Deleted states are kept; any other state becomes Modified on a scalar change
        /// before listeners are told.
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
    
        /// <summary>
        /// Leaves State alone; reference changes reach the tracker only through the original values
        /// recorded during fixup.
        /// </summary>
        protected virtual void OnNavigationPropertyChanged(String propertyName)
        {
            if (_propertyChanged != null)
            {
                _propertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    
        /// <summary>
        /// Implemented explicitly, so subscribers must go through the INotifyPropertyChanged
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
            // Created on first read, so the getter never returns null, and the new tracker is
            // hooked to HandleObjectStateChanging right away.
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
                // The handler moves from the old tracker to the new one, so only the current
                // tracker can clear references; assigning null is allowed and the next read
                // creates a fresh tracker.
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
            // Clearing both references when the entity becomes Deleted runs both fixups, which
            // take this answer out of the related collections.
            if (e.NewState == ObjectState.Deleted)
            {
                ClearNavigationProperties();
            }
        }

        #endregion

        #region Association Fixup
    
        /// <summary>
        /// Keeps the inverse side and the key consistent after CallScriptTemplateQuestion changes.
        /// </summary>
        private void FixupCallScriptTemplateQuestion(CallScriptTemplateQuestion previousValue)
        {
            if (IsDeserializing)
            {
                return;
            }
    
            // The Contains checks keep the collections free of duplicates and let the
            // collection-side fixup call back into this setter without looping.
            if (previousValue != null && previousValue.CallScriptTemplateAnswers.Contains(this))
            {
                previousValue.CallScriptTemplateAnswers.Remove(this);
            }
    
            if (CallScriptTemplateQuestion != null)
            {
                if (!CallScriptTemplateQuestion.CallScriptTemplateAnswers.Contains(this))
                {
                    CallScriptTemplateQuestion.CallScriptTemplateAnswers.Add(this);
                }
                // Example: assigning a question with ID 12 while QuestionID is 0 sets QuestionID
                // to 12; the key setter then sees matching IDs and keeps the reference.
                if (QuestionID != CallScriptTemplateQuestion.ID)
                {
                    QuestionID = CallScriptTemplateQuestion.ID;
                }
            }
    
            if (ChangeTracker.ChangeTrackingEnabled)
            {
                // If the reference has returned to the recorded original, the entry is dropped
                // because the change has been undone; otherwise the previous reference is
                // recorded.
                if (ChangeTracker.OriginalValues.ContainsKey("CallScriptTemplateQuestion")
                    && ChangeTracker.OriginalValues["CallScriptTemplateQuestion"] == CallScriptTemplateQuestion)
                {
                    ChangeTracker.OriginalValues.Remove("CallScriptTemplateQuestion");
                }
                else
                {
                    ChangeTracker.RecordOriginalValue("CallScriptTemplateQuestion", previousValue);
                }
                // The newly attached question starts tracking as well, so later edits on it are
                // tracked too.
                if (CallScriptTemplateQuestion != null && !CallScriptTemplateQuestion.ChangeTracker.ChangeTrackingEnabled)
                {
                    CallScriptTemplateQuestion.StartTracking();
                }
            }
        }
    
        /// <summary>
        /// Mirrors FixupCallScriptTemplateQuestion for idxAnswer, its CallScriptTemplateAnswers
        /// collection and the AnswerValue key.
        /// </summary>
        private void FixupidxAnswer(idxAnswer previousValue)
        {
            if (IsDeserializing)
            {
                return;
            }
    
            if (previousValue != null && previousValue.CallScriptTemplateAnswers.Contains(this))
            {
                previousValue.CallScriptTemplateAnswers.Remove(this);
            }
    
            if (idxAnswer != null)
            {
                if (!idxAnswer.CallScriptTemplateAnswers.Contains(this))
                {
                    idxAnswer.CallScriptTemplateAnswers.Add(this);
                }
                if (AnswerValue != idxAnswer.ID)
                {
                    AnswerValue = idxAnswer.ID;
                }
            }
    
            if (ChangeTracker.ChangeTrackingEnabled)
            {
                if (ChangeTracker.OriginalValues.ContainsKey("idxAnswer")
                    && ChangeTracker.OriginalValues["idxAnswer"] == idxAnswer)
                {
                    ChangeTracker.OriginalValues.Remove("idxAnswer");
                }
                else
                {
                    ChangeTracker.RecordOriginalValue("idxAnswer", previousValue);
                }
                if (idxAnswer != null && !idxAnswer.ChangeTracker.ChangeTrackingEnabled)
                {
                    idxAnswer.StartTracking();
                }
            }
        }

        #endregion

        #region Deserialization Methods
    
        /// <summary>
        /// Runs before members are filled, so setters skip key checks and fixup while the graph is
        /// half built.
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
            // From here on the ID is locked unless the state is Added, and reference changes
            // record original values.
            ChangeTracker.ChangeTrackingEnabled = true;
        }
    
        protected bool IsDeserializing { get; private set; }

        #endregion

        #region Methods
    
        /// <summary>
        /// Called when the entity turns Deleted; each assignment runs its fixup, so this answer
        /// leaves both related collections.
        /// </summary>
        protected virtual void ClearNavigationProperties()
        {
            CallScriptTemplateQuestion = null;
            idxAnswer = null;
        }

        #endregion
    }
}
