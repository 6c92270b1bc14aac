/*
 * Defines a serializable entity for one step of a call that keeps its foreign keys, its references
 * to related entities and its collection of queued messages consistent with one another while
 * recording changes in an ObjectChangeTracker. Scalar setters notify through OnPropertyChanged,
 * which also moves the tracker to Modified; the key setters that have a matching reference also
 * record the old key and drop a loaded reference whose ID no longer matches. Reference setters
 * hand off to a Fixup method that moves this step between the related entities' CallSteps
 * collections, copies the related ID into the key, and records or discards original values when
 * tracking is on. While IsDeserializing is true, fixups and reference clearing are skipped, and
 * tracking is switched on once deserialization ends.
 */
namespace AldaTix
{
    using System;
    using System.ComponentModel;
    using System.Runtime.Serialization;
    using System.Collections.Generic;
    
        /// <summary>
        /// IsReference = true makes the data contract serializer preserve object identity, so a
        /// step reached both directly and through a related entity's CallSteps is written once and
        /// the cycles between them survive a round trip. The KnownType list names the types that
        /// may appear in the graph reached from this class.
        /// </summary>
        [DataContract(IsReference = true)]
        [KnownType(typeof(CallScript))]
        [KnownType(typeof(MessagesQueue))]
        [KnownType(typeof(QuestionAnswer))]
        [KnownType(typeof(UsersAction))]
        [KnownType(typeof(Question))]
        [KnownType(typeof(CallActionStatus))]
        [KnownType(typeof(Call))]
        [KnownType(typeof(EmergencyMessage))]
        [KnownType(typeof(Sheet))]
        public class CallStep: IObjectWithChangeTracker, INotifyPropertyChanged
        {
            #region Primitive Properties
        
            /// <summary>
            /// Part of the key: once tracking is on, it may change only while the state is Added.
            /// Example: a step loaded with ID 7, tracking enabled, state Unchanged; assigning 8
            /// throws InvalidOperationException and _iD stays 7, while assigning 7 again fails the
            /// inequality check and does nothing.
            /// </summary>
            [DataMember]
            public int ID
            {
                get { return this._iD; }
                set
                {
                    if (this._iD != value)
                    {
                        if (ChangeTracker.ChangeTrackingEnabled && ChangeTracker.State != ObjectState.Added)
                        {
                            throw new System.InvalidOperationException("The property 'ID' is part of the object's key and cannot be changed. Changes to key properties can only be made when the object is not being tracked or is in the Added state.");
                        }
                        this._iD = value;
                        OnPropertyChanged("ID");
                    }
                }
            }
            private int _iD;
        
            /// <summary>
            /// Paired with the Call reference. Assigning a value that differs from the loaded
            /// Call's ID detaches that Call, and FixupCall removes this step from its CallSteps;
            /// FixupCall has no branch that resets CallID, so the new value is then simply stored.
            /// </summary>
            [DataMember]
            public int CallID
            {
                get { return this._callID; }
                set
                {
                    if (this._callID != value)
                    {
                        // Recorded before the field is overwritten so the tracker can see the
                        // value the key had before this edit.
                        this.ChangeTracker.RecordOriginalValue("CallID", this._callID);
                        // While deserializing, a loaded reference is left in place even if its ID
                        // differs, so members set by the serializer do not undo one another.
                        if (!IsDeserializing)
                        {
                            if (this.Call != null && this.Call.ID != value)
                            {
                                this.Call = null;
                            }
                        }
                        this._callID = value;
                        OnPropertyChanged("CallID");
                    }
                }
            }
            private int _callID;
        
            /// <summary>
            /// Plain value with no key or reference behavior: assigning an equal value raises
            /// nothing and leaves the tracker state untouched, while a different value notifies and
            /// marks the step Modified through OnPropertyChanged.
            /// </summary>
            [DataMember]
            public System.DateTime StepNumber
            {
                get { return this._stepNumber; }
                set
                {
                    if (this._stepNumber != value)
                    {
                        this._stepNumber = value;
                        OnPropertyChanged("StepNumber");
                    }
                }
            }
            private System.DateTime _stepNumber;
        
            /// <summary>
            /// Paired with the Form reference, which is of type Sheet.
            /// </summary>
            [DataMember]
            public Nullable<int> FormID
            {
                get { return this._formID; }
                set
                {
                    if (this._formID != value)
                    {
                        this.ChangeTracker.RecordOriginalValue("FormID", this._formID);
                        if (!IsDeserializing)
                        {
                            // Example: FormID is 3 and a Sheet with ID 3 is loaded; assigning 5
                            // sets Form to null, whose fixup removes this step from that Sheet's
                            // CallSteps and, with skipKeys false, sets FormID to null through this
                            // same setter. Control then returns here and the field is overwritten
                            // with 5, so the step ends with FormID 5 and no Form loaded.
                            if (this.Form != null && this.Form.ID != value)
                            {
                                this.Form = null;
                            }
                        }
                        this._formID = value;
                        OnPropertyChanged("FormID");
                    }
                }
            }
            private Nullable<int> _formID;
        
            /// <summary>
            /// Paired with the CallScript reference; same sequence as FormID, so the assigned value
            /// is what remains after a mismatched script is dropped.
            /// </summary>
            [DataMember]
            public Nullable<int> CallScriptID
            {
                get { return this._callScriptID; }
                set
                {
                    if (this._callScriptID != value)
                    {
                        this.ChangeTracker.RecordOriginalValue("CallScriptID", this._callScriptID);
                        if (!IsDeserializing)
                        {
                            if (this.CallScript != null && this.CallScript.ID != value)
                            {
                                this.CallScript = null;
                            }
                        }
                        this._callScriptID = value;
                        OnPropertyChanged("CallScriptID");
                    }
                }
            }
            private Nullable<int> _callScriptID;
        
            /// <summary>
            /// Paired with the Question reference and kept in step with it by FixupQuestion.
            /// </summary>
            [DataMember]
            public Nullable<int> QuestionID
            {
                get { return this._questionID; }
                set
                {
                    if (this._questionID != value)
                    {
                        this.ChangeTracker.RecordOriginalValue("QuestionID", this._questionID);
                        if (!IsDeserializing)
                        {
                            if (this.Question != null && this.Question.ID != value)
                            {
                                this.Question = null;
                            }
                        }
                        this._questionID = value;
                        OnPropertyChanged("QuestionID");
                    }
                }
            }
            private Nullable<int> _questionID;
        
            /// <summary>
            /// Paired with the QuestionAnswer reference rather than a property of the same name;
            /// FixupQuestionAnswer writes this key.
            /// </summary>
            [DataMember]
            public Nullable<int> AnswerID
            {
                get { return this._answerID; }
                set
                {
                    if (this._answerID != value)
                    {
                        this.ChangeTracker.RecordOriginalValue("AnswerID", this._answerID);
                        if (!IsDeserializing)
                        {
                            if (this.QuestionAnswer != null && this.QuestionAnswer.ID != value)
                            {
                                this.QuestionAnswer = null;
                            }
                        }
                        this._answerID = value;
                        OnPropertyChanged("AnswerID");
                    }
                }
            }
            private Nullable<int> _answerID;
        
            /// <summary>
            /// String inequality compares contents, so assigning an equal but distinct string
            /// instance is a no-op.
            /// </summary>
            [DataMember]
            public string FreeAnswerDetails
            {
                get { return this._freeAnswerDetails; }
                set
                {
                    if (this._freeAnswerDetails != value)
                    {
                        this._freeAnswerDetails = value;
                        OnPropertyChanged("FreeAnswerDetails");
                    }
                }
            }
            private string _freeAnswerDetails;
        
            /// <summary>
            /// Paired with the UsersAction reference; FixupUsersAction writes this key.
            /// </summary>
            [DataMember]
            public Nullable<int> ActionID
            {
                get { return this._actionID; }
                set
                {
                    if (this._actionID != value)
                    {
                        this.ChangeTracker.RecordOriginalValue("ActionID", this._actionID);
                        if (!IsDeserializing)
                        {
                            if (this.UsersAction != null && this.UsersAction.ID != value)
                            {
                                this.UsersAction = null;
                            }
                        }
                        this._actionID = value;
                        OnPropertyChanged("ActionID");
                    }
                }
            }
            private Nullable<int> _actionID;
        
            /// <summary>
            /// No reference is paired with this key in this class, so changing it records no
            /// original value and detaches nothing.
            /// </summary>
            [DataMember]
            public Nullable<int> CallCenterID
            {
                get { return this._callCenterID; }
                set
                {
                    if (this._callCenterID != value)
                    {
                        this._callCenterID = value;
                        OnPropertyChanged("CallCenterID");
                    }
                }
            }
            private Nullable<int> _callCenterID;
        
            /// <summary>
            /// Paired with the EmergencyMessage reference; FixupEmergencyMessage writes this key.
            /// </summary>
            [DataMember]
            public Nullable<int> EmergencyID
            {
                get { return this._emergencyID; }
                set
                {
                    if (this._emergencyID != value)
                    {
                        this.ChangeTracker.RecordOriginalValue("EmergencyID", this._emergencyID);
                        if (!IsDeserializing)
                        {
                            if (this.EmergencyMessage != null && this.EmergencyMessage.ID != value)
                            {
                                this.EmergencyMessage = null;
                            }
                        }
                        this._emergencyID = value;
                        OnPropertyChanged("EmergencyID");
                    }
                }
            }
            private Nullable<int> _emergencyID;
        
            /// <summary>
            /// Like CallCenterID, an unpaired key: only notification and the Modified state follow
            /// a change.
            /// </summary>
            [DataMember]
            public Nullable<int> StatusID
            {
                get { return this._statusID; }
                set
                {
                    if (this._statusID != value)
                    {
                        this._statusID = value;
                        OnPropertyChanged("StatusID");
                    }
                }
            }
            private Nullable<int> _statusID;
        
            /// <summary>
            /// Null and false are distinct values here, so moving from null to false counts as a
            /// change and marks the step Modified.
            /// </summary>
            [DataMember]
            public Nullable<bool> State
            {
                get { return this._state; }
                set
                {
                    if (this._state != value)
                    {
                        this._state = value;
                        OnPropertyChanged("State");
                    }
                }
            }
            private Nullable<bool> _state;
        
            [DataMember]
            public string StateValue
            {
                get { return this._stateValue; }
                set
                {
                    if (this._stateValue != value)
                    {
                        this._stateValue = value;
                        OnPropertyChanged("StateValue");
                    }
                }
            }
            private string _stateValue;
        
            [DataMember]
            public string Remark
            {
                get { return this._remark; }
                set
                {
                    if (this._remark != value)
                    {
                        this._remark = value;
                        OnPropertyChanged("Remark");
                    }
                }
            }
            private string _remark;
        
            /// <summary>
            /// Nullable timestamp compared with lifted equality, so going from null to a value or
            /// back to null counts as a change.
            /// </summary>
            [DataMember]
            public Nullable<System.DateTime> record_time
            {
                get { return this._record_time; }
                set
                {
                    if (this._record_time != value)
                    {
                        this._record_time = value;
                        OnPropertyChanged("record_time");
                    }
                }
            }
            private Nullable<System.DateTime> _record_time;
        
            /// <summary>
            /// Paired with the CallActionStatus reference; FixupCallActionStatus writes this key.
            /// </summary>
            [DataMember]
            public Nullable<int> ActionStatusID
            {
                get { return this._actionStatusID; }
                set
                {
                    if (this._actionStatusID != value)
                    {
                        this.ChangeTracker.RecordOriginalValue("ActionStatusID", this._actionStatusID);
                        if (!IsDeserializing)
                        {
                            if (this.CallActionStatus != null && this.CallActionStatus.ID != value)
                            {
                                this.CallActionStatus = null;
                            }
                        }
                        this._actionStatusID = value;
                        OnPropertyChanged("ActionStatusID");
                    }
                }
            }
            private Nullable<int> _actionStatusID;
        
            [DataMember]
            public string ActionSendName
            {
                get { return this._actionSendName; }
                set
                {
                    if (this._actionSendName != value)
                    {
                        this._actionSendName = value;
                        OnPropertyChanged("ActionSendName");
                    }
                }
            }
            private string _actionSendName;
        
            [DataMember]
            public string ActionSendTo
            {
                get { return this._actionSendTo; }
                set
                {
                    if (this._actionSendTo != value)
                    {
                        this._actionSendTo = value;
                        OnPropertyChanged("ActionSendTo");
                    }
                }
            }
            private string _actionSendTo;
        
            /// <summary>
            /// Unpaired key, as are ContactActionID and ContactPhoneType below: no reference is
            /// cleared when they change.
            /// </summary>
            [DataMember]
            public Nullable<int> ContactID
            {
                get { return this._contactID; }
                set
                {
                    if (this._contactID != value)
                    {
                        this._contactID = value;
                        OnPropertyChanged("ContactID");
                    }
                }
            }
            private Nullable<int> _contactID;
        
            [DataMember]
            public Nullable<int> ContactActionID
            {
                get { return this._contactActionID; }
                set
                {
                    if (this._contactActionID != value)
                    {
                        this._contactActionID = value;
                        OnPropertyChanged("ContactActionID");
                    }
                }
            }
            private Nullable<int> _contactActionID;
        
            [DataMember]
            public Nullable<int> ContactPhoneType
            {
                get { return this._contactPhoneType; }
                set
                {
                    if (this._contactPhoneType != value)
                    {
                        this._contactPhoneType = value;
                        OnPropertyChanged("ContactPhoneType");
                    }
                }
            }
            private Nullable<int> _contactPhoneType;
        
            /// <summary>
            /// Plain string value with the same notify-on-change behavior as the other scalar
            /// properties.
            /// </summary>
            [DataMember]
            public string ReshetCallUUID
            {
                get { return this._reshetCallUUID; }
                set
                {
                    if (this._reshetCallUUID != value)
                    {
                        this._reshetCallUUID = value;
                        OnPropertyChanged("ReshetCallUUID");
                    }
                }
            }
            private string _reshetCallUUID;

            #endregion
            #region Navigation Properties
        
            /// <summary>
            /// Reference changes compare by identity, so assigning a different instance with the
            /// same ID still runs the fixup. OnNavigationPropertyChanged notifies without touching
            /// the state; the step becomes Modified only if the fixup changes ActionStatusID.
            /// </summary>
            [DataMember]
            public CallActionStatus CallActionStatus
            {
                get { return this._callActionStatus; }
                set
                {
                    if (!ReferenceEquals(this._callActionStatus, value))
                    {
                        // The previous value is captured before the field is overwritten because
                        // the fixup needs it to take this step out of the old status's CallSteps.
                        var previousValue = this._callActionStatus;
                        this._callActionStatus = value;
                        FixupCallActionStatus(previousValue);
                        OnNavigationPropertyChanged("CallActionStatus");
                    }
                }
            }
            private CallActionStatus _callActionStatus;
        
            /// <summary>
            /// Setting a Call adds this step to that Call's CallSteps and copies Call.ID into
            /// CallID; setting null removes it from the old Call but leaves CallID unchanged.
            /// </summary>
            [DataMember]
            public Call Call
            {
                get { return this._call; }
                set
                {
                    if (!ReferenceEquals(this._call, value))
                    {
                        var previousValue = this._call;
                        this._call = value;
                        FixupCall(previousValue);
                        OnNavigationPropertyChanged("Call");
                    }
                }
            }
            private Call _call;
        
            /// <summary>
            /// Kept in step with CallScriptID by FixupCallScript; setting null also nulls that key.
            /// </summary>
            [DataMember]
            public CallScript CallScript
            {
                get { return this._callScript; }
                set
                {
                    if (!ReferenceEquals(this._callScript, value))
                    {
                        var previousValue = this._callScript;
                        this._callScript = value;
                        FixupCallScript(previousValue);
                        OnNavigationPropertyChanged("CallScript");
                    }
                }
            }
            private CallScript _callScript;
        
            /// <summary>
            /// Kept in step with EmergencyID by FixupEmergencyMessage.
            /// </summary>
            [DataMember]
            public EmergencyMessage EmergencyMessage
            {
                get { return this._emergencyMessage; }
                set
                {
                    if (!ReferenceEquals(this._emergencyMessage, value))
                    {
                        var previousValue = this._emergencyMessage;
                        this._emergencyMessage = value;
                        FixupEmergencyMessage(previousValue);
                        OnNavigationPropertyChanged("EmergencyMessage");
                    }
                }
            }
            private EmergencyMessage _emergencyMessage;
        
            /// <summary>
            /// The reference behind FormID; its fixup uses the Sheet's CallSteps collection.
            /// </summary>
            [DataMember]
            public Sheet Form
            {
                get { return this._form; }
                set
                {
                    if (!ReferenceEquals(this._form, value))
                    {
                        var previousValue = this._form;
                        this._form = value;
                        FixupForm(previousValue);
                        OnNavigationPropertyChanged("Form");
                    }
                }
            }
            private Sheet _form;
        
            /// <summary>
            /// Kept in step with QuestionID by FixupQuestion.
            /// </summary>
            [DataMember]
            public Question Question
            {
                get { return this._question; }
                set
                {
                    if (!ReferenceEquals(this._question, value))
                    {
                        var previousValue = this._question;
                        this._question = value;
                        FixupQuestion(previousValue);
                        OnNavigationPropertyChanged("Question");
                    }
                }
            }
            private Question _question;
        
            /// <summary>
            /// Writes AnswerID through FixupQuestionAnswer.
            /// </summary>
            [DataMember]
            public QuestionAnswer QuestionAnswer
            {
                get { return this._questionAnswer; }
                set
                {
                    if (!ReferenceEquals(this._questionAnswer, value))
                    {
                        var previousValue = this._questionAnswer;
                        this._questionAnswer = value;
                        FixupQuestionAnswer(previousValue);
                        OnNavigationPropertyChanged("QuestionAnswer");
                    }
                }
            }
            private QuestionAnswer _questionAnswer;
        
            /// <summary>
            /// Writes ActionID through FixupUsersAction.
            /// </summary>
            [DataMember]
            public UsersAction UsersAction
            {
                get { return this._usersAction; }
                set
                {
                    if (!ReferenceEquals(this._usersAction, value))
                    {
                        var previousValue = this._usersAction;
                        this._usersAction = value;
                        FixupUsersAction(previousValue);
                        OnNavigationPropertyChanged("UsersAction");
                    }
                }
            }
            private UsersAction _usersAction;
        
            /// <summary>
            /// Created on first read with the fixup handler attached, so this getter never returns
            /// null and changes the collection reports through CollectionChanged reach
            /// FixupMessagesQueues.
            /// </summary>
            [DataMember]
            public TrackableCollection<MessagesQueue> MessagesQueues
            {
                get
                {
                    if (this._messagesQueues == null)
                    {
                        this._messagesQueues = new TrackableCollection<MessagesQueue>();
                        this._messagesQueues.CollectionChanged += FixupMessagesQueues;
                    }
                    return this._messagesQueues;
                }
                set
                {
                    if (!ReferenceEquals(this._messagesQueues, value))
                    {
                        // Replacing the whole collection is allowed only while tracking is off;
                        // otherwise InvalidOperationException is thrown and the current collection
                        // stays.
                        if (ChangeTracker.ChangeTrackingEnabled)
                        {
                            throw new InvalidOperationException("Cannot set the FixupChangeTrackingCollection when ChangeTracking is enabled");
                        }
                        // The handler moves from the old collection to the new one, so edits to a
                        // discarded collection no longer touch this step; assigning null leaves no
                        // handler, and the next read creates a fresh empty collection.
                        if (this._messagesQueues != null)
                        {
                            this._messagesQueues.CollectionChanged -= FixupMessagesQueues;
                        }
                        this._messagesQueues = value;
                        if (this._messagesQueues != null)
                        {
                            this._messagesQueues.CollectionChanged += FixupMessagesQueues;
                        }
                        OnNavigationPropertyChanged("MessagesQueues");
                    }
                }
            }
            private TrackableCollection<MessagesQueue> _messagesQueues;

            #endregion
            #region ChangeTracking
        
            /// <summary>
            /// A scalar change turns an Unchanged or Modified step into Modified; Added and Deleted
            /// are left alone, so an edit never turns a new step into a modified one or undoes a
            /// delete.
            /// </summary>
            protected virtual void OnPropertyChanged(string propertyName)
            {
                if (this.ChangeTracker.State != ObjectState.Added && this.ChangeTracker.State != ObjectState.Deleted)
                {
                    this.ChangeTracker.State = ObjectState.Modified;
                }
                // Raised only when a handler is subscribed through the explicit interface event.
                if (_propertyChanged != null)
                {
                    _propertyChanged(this, new PropertyChangedEventArgs(propertyName));
                }
            }
        
            /// <summary>
            /// Navigation changes notify but leave the state alone; the state changes only when the
            /// fixup alters a key through its setter.
            /// </summary>
            protected virtual void OnNavigationPropertyChanged(string propertyName)
            {
                if (_propertyChanged != null)
                {
                    _propertyChanged(this, new PropertyChangedEventArgs(propertyName));
                }
            }
        
            /// <summary>
            /// Explicit implementation: subscribers attach through INotifyPropertyChanged, and both
            /// raise methods invoke this private backing event.
            /// </summary>
            event PropertyChangedEventHandler INotifyPropertyChanged.PropertyChanged
            {
                add { _propertyChanged += value; }
                remove { _propertyChanged -= value; }
            }
            private event PropertyChangedEventHandler _propertyChanged;
            private ObjectChangeTracker _changeTracker;
        
            /// <summary>
            /// Serialized with the entity as a data member. Created lazily on first read; the
            /// setter moves the ObjectStateChanging subscription so only the current tracker's
            /// transition to Deleted clears navigation properties.
            /// </summary>
            [DataMember]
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
        
            /// <summary>
            /// When the step is about to become Deleted, all references are cleared; their fixups
            /// take this step out of every related CallSteps collection and null the nullable keys,
            /// while CallID stays because FixupCall never resets it.
            /// </summary>
            private void HandleObjectStateChanging(object sender, ObjectStateChangingEventArgs e)
            {
                if (e.NewState == ObjectState.Deleted)
                {
                    ClearNavigationProperties();
                }
            }
        
        
            /// <summary>
            /// True only between OnDeserializingMethod and OnDeserializedMethod; the fixups and the
            /// key setters' reference clearing check it.
            /// </summary>
            protected bool IsDeserializing { get; private set; }
        
            /// <summary>
            /// The serializer assigns the DataMember properties through their setters, so this flag
            /// must be raised first to stop those setters from rewiring relationships while the
            /// graph is only partly read.
            /// </summary>
            [OnDeserializing]
            public void OnDeserializingMethod(StreamingContext context)
            {
                IsDeserializing = true;
            }
        
            /// <summary>
            /// The flag is lowered first so later setter calls behave normally, then tracking is
            /// switched on so edits after a round trip are recorded; reading ChangeTracker creates
            /// a tracker if none was deserialized.
            /// </summary>
            [OnDeserialized]
            public void OnDeserializedMethod(StreamingContext context)
            {
                IsDeserializing = false;
                ChangeTracker.ChangeTrackingEnabled = true;
            }
        
            /// <summary>
            /// Each reference is nulled through its property so its fixup runs, and because the
            /// setters pass no skipKeys argument the nullable keys become null too. MessagesQueues
            /// is read through its getter, so an empty collection is created if none existed before
            /// Clear.
            /// </summary>
            protected virtual void ClearNavigationProperties()
            {
                this.CallActionStatus = null;
                this.Call = null;
                this.CallScript = null;
                this.EmergencyMessage = null;
                this.Form = null;
                this.Question = null;
                this.QuestionAnswer = null;
                this.UsersAction = null;
                this.MessagesQueues.Clear();
            }

            #endregion
            #region Association Fixup
        
            /// <summary>
            /// Keeps both sides of the association consistent after CallActionStatus changes:
            /// remove this step from the old status's CallSteps, add it to the new one's if
            /// missing, then copy the new ID into ActionStatusID, or null the key when the
            /// reference was cleared unless skipKeys is true. Returns at once while deserializing
            /// so the serializer's partial graph is left as read.
            /// </summary>
            private void FixupCallActionStatus(CallActionStatus previousValue, bool skipKeys = false)
            {
                if (IsDeserializing)
                {
                    return;
                }
        
                // The Contains guards keep the collections free of duplicates and make a repeated
                // fixup harmless.
                if (previousValue != null && previousValue.CallSteps.Contains(this))
                {
                    previousValue.CallSteps.Remove(this);
                }
                
                if (CallActionStatus != null)
                {
                    if (!CallActionStatus.CallSteps.Contains(this))
                    {
                        CallActionStatus.CallSteps.Add(this);
                    }
                    // Goes through the ActionStatusID setter, which records the original key and
                    // marks the step Modified if the ID differs; since the loaded reference now
                    // matches, that setter does not clear it again.
                    ActionStatusID = CallActionStatus.ID;

                }
                else if (!skipKeys)
                {
                    ActionStatusID = null;

                }
                // If the recorded original equals the current reference, the change has been
                // undone and the entry is removed; otherwise the previous reference is recorded.
                // Example: status A replaced by B records A; replacing B with A again finds A
                // recorded and equal to the current value, so the entry is deleted.
                if (ChangeTracker.ChangeTrackingEnabled)
                {
                    if (ChangeTracker.OriginalValues.ContainsKey("CallActionStatus")
                        && (ChangeTracker.OriginalValues["CallActionStatus"] == CallActionStatus))
                    {
                        ChangeTracker.OriginalValues.Remove("CallActionStatus");
                    }
                    else
                    {
                        ChangeTracker.RecordOriginalValue("CallActionStatus", previousValue);
                    }
                    // A related entity reached while tracking is on starts tracking too, so its
                    // own later edits are recorded.
                    if (CallActionStatus != null && !CallActionStatus.ChangeTracker.ChangeTrackingEnabled)
                    {
                        CallActionStatus.StartTracking();
                    }
                }
            }
        
            /// <summary>
            /// Same steps as the other reference fixups, except there is no skipKeys parameter and
            /// no branch for a null Call, so clearing Call removes this step from the old Call's
            /// CallSteps without touching CallID.
            /// </summary>
            private void FixupCall(Call previousValue)
            {
                if (IsDeserializing)
                {
                    return;
                }
        
                if (previousValue != null && previousValue.CallSteps.Contains(this))
                {
                    previousValue.CallSteps.Remove(this);
                }
                
                if (Call != null)
                {
                    if (!Call.CallSteps.Contains(this))
                    {
                        Call.CallSteps.Add(this);
                    }
                    CallID = Call.ID;

                }
                // Original-value bookkeeping for Call follows the same undo rule as for
                // CallActionStatus.
                if (ChangeTracker.ChangeTrackingEnabled)
                {
                    if (ChangeTracker.OriginalValues.ContainsKey("Call")
                        && (ChangeTracker.OriginalValues["Call"] == Call))
                    {
                        ChangeTracker.OriginalValues.Remove("Call");
                    }
                    else
                    {
                        ChangeTracker.RecordOriginalValue("Call", previousValue);
                    }
                    if (Call != null && !Call.ChangeTracker.ChangeTrackingEnabled)
                    {
                        Call.StartTracking();
                    }
                }
            }
        
            /// <summary>
            /// Same sequence for CallScript. No setter in this class passes skipKeys, so clearing
            /// the reference always nulls CallScriptID here.
            /// </summary>
            private void FixupCallScript(CallScript previousValue, bool skipKeys = false)
            {
                if (IsDeserializing)
                {
                    return;
                }
        
                if (previousValue != null && previousValue.CallSteps.Contains(this))
                {
                    previousValue.CallSteps.Remove(this);
                }
                
                if (CallScript != null)
                {
                    if (!CallScript.CallSteps.Contains(this))
                    {
                        CallScript.CallSteps.Add(this);
                    }
                    CallScriptID = CallScript.ID;

                }
                else if (!skipKeys)
                {
                    CallScriptID = null;

                }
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
            /// Same sequence for EmergencyMessage and EmergencyID; assigning the reference
            /// overwrites any EmergencyID set earlier by hand.
            /// </summary>
            private void FixupEmergencyMessage(EmergencyMessage previousValue, bool skipKeys = false)
            {
                if (IsDeserializing)
                {
                    return;
                }
        
                if (previousValue != null && previousValue.CallSteps.Contains(this))
                {
                    previousValue.CallSteps.Remove(this);
                }
                
                if (EmergencyMessage != null)
                {
                    if (!EmergencyMessage.CallSteps.Contains(this))
                    {
                        EmergencyMessage.CallSteps.Add(this);
                    }
                    EmergencyID = EmergencyMessage.ID;

                }
                else if (!skipKeys)
                {
                    EmergencyID = null;

                }
                if (ChangeTracker.ChangeTrackingEnabled)
                {
                    if (ChangeTracker.OriginalValues.ContainsKey("EmergencyMessage")
                        && (ChangeTracker.OriginalValues["EmergencyMessage"] == EmergencyMessage))
                    {
                        ChangeTracker.OriginalValues.Remove("EmergencyMessage");
                    }
                    else
                    {
                        ChangeTracker.RecordOriginalValue("EmergencyMessage", previousValue);
                    }
                    if (EmergencyMessage != null && !EmergencyMessage.ChangeTracker.ChangeTrackingEnabled)
                    {
                        EmergencyMessage.StartTracking();
                    }
                }
            }
        
            /// <summary>
            /// Same sequence for Form, using the Sheet's CallSteps and writing FormID.
            /// </summary>
            private void FixupForm(Sheet previousValue, bool skipKeys = false)
            {
                if (IsDeserializing)
                {
                    return;
                }
        
                if (previousValue != null && previousValue.CallSteps.Contains(this))
                {
                    previousValue.CallSteps.Remove(this);
                }
                
                if (Form != null)
                {
                    if (!Form.CallSteps.Contains(this))
                    {
                        Form.CallSteps.Add(this);
                    }
                    FormID = Form.ID;

                }
                else if (!skipKeys)
                {
                    FormID = null;

                }
                if (ChangeTracker.ChangeTrackingEnabled)
                {
                    if (ChangeTracker.OriginalValues.ContainsKey("Form")
                        && (ChangeTracker.OriginalValues["Form"] == Form))
                    {
                        ChangeTracker.OriginalValues.Remove("Form");
                    }
                    else
                    {
                        ChangeTracker.RecordOriginalValue("Form", previousValue);
                    }
                    if (Form != null && !Form.ChangeTracker.ChangeTrackingEnabled)
                    {
                        Form.StartTracking();
                    }
                }
            }
        
            /// <summary>
            /// Same sequence for Question and QuestionID.
            /// </summary>
            private void FixupQuestion(Question previousValue, bool skipKeys = false)
            {
                if (IsDeserializing)
                {
                    return;
                }
        
                if (previousValue != null && previousValue.CallSteps.Contains(this))
                {
                    previousValue.CallSteps.Remove(this);
                }
                
                if (Question != null)
                {
                    if (!Question.CallSteps.Contains(this))
                    {
                        Question.CallSteps.Add(this);
                    }
                    QuestionID = Question.ID;

                }
                else if (!skipKeys)
                {
                    QuestionID = null;

                }
                if (ChangeTracker.ChangeTrackingEnabled)
                {
                    if (ChangeTracker.OriginalValues.ContainsKey("Question")
                        && (ChangeTracker.OriginalValues["Question"] == Question))
                    {
                        ChangeTracker.OriginalValues.Remove("Question");
                    }
                    else
                    {
                        ChangeTracker.RecordOriginalValue("Question", previousValue);
                    }
                    if (Question != null && !Question.ChangeTracker.ChangeTrackingEnabled)
                    {
                        Question.StartTracking();
                    }
                }
            }
        
            /// <summary>
            /// Same sequence for QuestionAnswer; the key written is AnswerID.
            /// </summary>
            private void FixupQuestionAnswer(QuestionAnswer previousValue, bool skipKeys = false)
            {
                if (IsDeserializing)
                {
                    return;
                }
        
                if (previousValue != null && previousValue.CallSteps.Contains(this))
                {
                    previousValue.CallSteps.Remove(this);
                }
                
                if (QuestionAnswer != null)
                {
                    if (!QuestionAnswer.CallSteps.Contains(this))
                    {
                        QuestionAnswer.CallSteps.Add(this);
                    }
                    AnswerID = QuestionAnswer.ID;

                }
                else if (!skipKeys)
                {
                    AnswerID = null;

                }
                if (ChangeTracker.ChangeTrackingEnabled)
                {
                    if (ChangeTracker.OriginalValues.ContainsKey("QuestionAnswer")
                        && (ChangeTracker.OriginalValues["QuestionAnswer"] == QuestionAnswer))
                    {
                        ChangeTracker.OriginalValues.Remove("QuestionAnswer");
                    }
                    else
                    {
                        ChangeTracker.RecordOriginalValue("QuestionAnswer", previousValue);
                    }
                    if (QuestionAnswer != null && !QuestionAnswer.ChangeTracker.ChangeTrackingEnabled)
                    {
                        QuestionAnswer.StartTracking();
                    }
                }
            }
        
            /// <summary>
            /// Same sequence for UsersAction; the key written is ActionID.
            /// </summary>
            private void FixupUsersAction(UsersAction previousValue, bool skipKeys = false)
            {
                if (IsDeserializing)
                {
                    return;
                }
        
                if (previousValue != null && previousValue.CallSteps.Contains(this))
                {
                    previousValue.CallSteps.Remove(this);
                }
                
                if (UsersAction != null)
                {
                    if (!UsersAction.CallSteps.Contains(this))
                    {
                        UsersAction.CallSteps.Add(this);
                    }
                    ActionID = UsersAction.ID;

                }
                else if (!skipKeys)
                {
                    ActionID = null;

                }
                if (ChangeTracker.ChangeTrackingEnabled)
                {
                    if (ChangeTracker.OriginalValues.ContainsKey("UsersAction")
                        && (ChangeTracker.OriginalValues["UsersAction"] == UsersAction))
                    {
                        ChangeTracker.OriginalValues.Remove("UsersAction");
                    }
                    else
                    {
                        ChangeTracker.RecordOriginalValue("UsersAction", previousValue);
                    }
                    if (UsersAction != null && !UsersAction.ChangeTracker.ChangeTrackingEnabled)
                    {
                        UsersAction.StartTracking();
                    }
                }
            }
        
            /// <summary>
            /// Handles CollectionChanged from MessagesQueues: each added item is pointed back at
            /// this step and, with tracking on, starts tracking and is recorded as an addition;
            /// each removed item is released and, with tracking on, recorded as a removal.
            /// </summary>
            private void FixupMessagesQueues(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
            {
                if (IsDeserializing)
                {
                    return;
                }
        
                // Both lists are checked because one event can carry additions, removals or both,
                // as a replace does.
                if (e.NewItems != null)
                {
                    foreach (MessagesQueue item in e.NewItems)
                    {
                        // The back-reference is set first, so in a replace the new item is linked
                        // before the old one is released below.
                        item.CallStep = this;
                        if (ChangeTracker.ChangeTrackingEnabled)
                        {
                            if (!item.ChangeTracker.ChangeTrackingEnabled)
                            {
                                item.StartTracking();
                            }
                            ChangeTracker.RecordAdditionToCollectionProperties("MessagesQueues", item);
                        }
                    }
                }
        
                if (e.OldItems != null)
                {
                    foreach (MessagesQueue item in e.OldItems)
                    {
                        // The back-reference is cleared only while it still points at this step,
                        // so an item already moved to another step is not detached from its new
                        // owner.
                        if (ReferenceEquals(item.CallStep, this))
                        {
                            item.CallStep = null;
                        }
                        // The removal is recorded even when the item's back-reference pointed
                        // elsewhere, since it has still left this collection.
                        if (ChangeTracker.ChangeTrackingEnabled)
                        {
                            ChangeTracker.RecordRemovalFromCollectionProperties("MessagesQueues", item);
                        }
                    }
                }
            }

            #endregion
        }
}
