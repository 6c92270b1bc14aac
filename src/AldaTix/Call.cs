/*
 * Holds one call record as a serializable entity that tracks its own changes and keeps its links
 * to related objects consistent in both directions. Each scalar setter ignores writes of an equal
 * value; otherwise it stores the value and calls OnPropertyChanged, which moves the tracker to
 * Modified and raises PropertyChanged. Assigning a single-valued reference such as Department or
 * User runs a Fixup method. That method moves this call from the old parent's Calls to the new
 * one's, copies the parent's ID into the matching key property, and records the original
 * reference. Adding to or removing from the child collections sets or clears each child's Call
 * back reference. While the serializer fills the object, IsDeserializing suppresses all of this,
 * and tracking is switched on once it finishes.
 */
using System.Linq;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Collections.Specialized;
using System;

namespace AldaTix
{
    /// <summary>
    /// The KnownType list lets the data contract serializer handle the related entity types
    /// reachable through the navigation properties. IsReference = true keeps object identity, so
    /// cycles such as a Department whose Calls contains this call are written once, not recursed
    /// into forever.
    /// </summary>
    [KnownType(typeof(CallStep))]
    [KnownType(typeof(User))]
    [KnownType(typeof(Department))]
    [KnownType(typeof(ReasonsNoBilling))]
    [KnownType(typeof(ReasonsNoDistribution))]
    [KnownType(typeof(DistributionsList))]
    [KnownType(typeof(MessagesQueue))]
    [DataContract(IsReference = true)]
    public class Call: IObjectWithChangeTracker, INotifyPropertyChanged
    {
        /// <summary>
        /// Backing fields for the DataMember properties below; every setter compares the incoming
        /// value with its field and does nothing, not even a notification, when they are equal.
        /// </summary>
        private int _iD;
        private int? _callCenterID;
        private System.DateTime _startDate;
        private decimal _callTime;
        private decimal _totalTime;
        private System.DateTime _endTime;
        private int _userID;
        private bool _isUrgent;
        private bool _isCallBack;
        private bool _isMobile;
        private int _departmentID;
        private string _customerInfo;
        private bool _isNoBilling;
        private string _noBillingRemark;
        private bool _noBillingApprove;
        private bool _isClose;
        private string _remark;
        private string _callCenterAudioLink;
        private string _audioLink;
        private System.Nullable<System.DateTime> _record_time;
        private int? _noBillingReasonID;
        private bool? _isNoDistribution;
        private string _isNoDistributionRemark;
        private int? _noDistributionReasonID;
        private bool? _isDone;
        private string _reshetCallUUID;
    
        [DataMember]
        public int ID
        {
            get
            {
                return _iD;
            }
            set
            {
                if (_iD != value)
                {
                    // ID is a key, so once tracking is enabled only an entity in the Added state
                    // may change it. Example: a call with tracking on in state Unchanged that is
                    // given a new ID throws InvalidOperationException and keeps its old ID.
                    if (ChangeTracker.ChangeTrackingEnabled && ChangeTracker.State != ObjectState.Added)
                    {
                        throw new System.InvalidOperationException("The property 'ID' is part of the object's key and cannot be changed. Changes to key properties can only be made when the object is not being tracked or is in the Added state.");
                    }
                    _iD = value;
                    OnPropertyChanged("ID");
                }
            }
        }
    
        [DataMember]
        public int? CallCenterID
        {
            get
            {
                return _callCenterID;
            }
            set
            {
                // The lifted != on int? treats null and a number as different and null versus null
                // as equal, so null to 5 raises a notification while null to null does not.
                if (_callCenterID != value)
                {
                    _callCenterID = value;
                    OnPropertyChanged("CallCenterID");
                }
            }
        }
    
        [DataMember]
        public System.DateTime StartDate
        {
            get
            {
                return _startDate;
            }
            set
            {
                if (_startDate != value)
                {
                    _startDate = value;
                    OnPropertyChanged("StartDate");
                }
            }
        }
    
        [DataMember]
        public decimal CallTime
        {
            get
            {
                return _callTime;
            }
            set
            {
                if (_callTime != value)
                {
                    _callTime = value;
                    OnPropertyChanged("CallTime");
                }
            }
        }
    
        [DataMember]
        public decimal TotalTime
        {
            get
            {
                return _totalTime;
            }
            set
            {
                if (_totalTime != value)
                {
                    _totalTime = value;
                    OnPropertyChanged("TotalTime");
                }
            }
        }
    
        [DataMember]
        public System.DateTime EndTime
        {
            get
            {
                return _endTime;
            }
            set
            {
                if (_endTime != value)
                {
                    _endTime = value;
                    OnPropertyChanged("EndTime");
                }
            }
        }
    
        [DataMember]
        public int UserID
        {
            get
            {
                return _userID;
            }
            set
            {
                if (_userID != value)
                {
                    // The old key is passed to the tracker before it is overwritten. If a loaded
                    // User reference disagrees with the new key it is dropped, so key and
                    // reference never point at different users. Example: User.ID is 7 and UserID
                    // is set to 9, so User becomes null, FixupUser removes this call from user 7's
                    // Calls, and _userID then becomes 9. During deserialization the reference
                    // check is skipped, because members arrive in serializer order and the
                    // reference may not match yet.
                    ChangeTracker.RecordOriginalValue("UserID", _userID);
                    if (!IsDeserializing)
                    {
                        if (User != null && User.ID != value)
                        {
                            User = null;
                        }
                    }
                    _userID = value;
                    OnPropertyChanged("UserID");
                }
            }
        }
    
        [DataMember]
        public bool IsUrgent
        {
            get
            {
                return _isUrgent;
            }
            set
            {
                if (_isUrgent != value)
                {
                    _isUrgent = value;
                    OnPropertyChanged("IsUrgent");
                }
            }
        }
    
        [DataMember]
        public bool IsCallBack
        {
            get
            {
                return _isCallBack;
            }
            set
            {
                if (_isCallBack != value)
                {
                    _isCallBack = value;
                    OnPropertyChanged("IsCallBack");
                }
            }
        }
    
        [DataMember]
        public bool IsMobile
        {
            get
            {
                return _isMobile;
            }
            set
            {
                if (_isMobile != value)
                {
                    _isMobile = value;
                    OnPropertyChanged("IsMobile");
                }
            }
        }
    
        [DataMember]
        public int DepartmentID
        {
            get
            {
                return _departmentID;
            }
            set
            {
                if (_departmentID != value)
                {
                    // Same pattern as UserID: record the old key, then drop a Department reference
                    // whose ID no longer matches, so DepartmentID and Department cannot disagree.
                    // Outside deserialization, clearing the reference detaches this call from that
                    // department's Calls.
                    ChangeTracker.RecordOriginalValue("DepartmentID", _departmentID);
                    if (!IsDeserializing)
                    {
                        if (Department != null && Department.ID != value)
                        {
                            Department = null;
                        }
                    }
                    _departmentID = value;
                    OnPropertyChanged("DepartmentID");
                }
            }
        }
    
        [DataMember]
        public string CustomerInfo
        {
            get
            {
                return _customerInfo;
            }
            set
            {
                // String != compares contents, so assigning an equal string held in a different
                // instance raises no notification and leaves the tracker state alone.
                if (_customerInfo != value)
                {
                    _customerInfo = value;
                    OnPropertyChanged("CustomerInfo");
                }
            }
        }
    
        [DataMember]
        public bool IsNoBilling
        {
            get
            {
                return _isNoBilling;
            }
            set
            {
                if (_isNoBilling != value)
                {
                    _isNoBilling = value;
                    OnPropertyChanged("IsNoBilling");
                }
            }
        }
    
        [DataMember]
        public string NoBillingRemark
        {
            get
            {
                return _noBillingRemark;
            }
            set
            {
                if (_noBillingRemark != value)
                {
                    _noBillingRemark = value;
                    OnPropertyChanged("NoBillingRemark");
                }
            }
        }
    
        [DataMember]
        public bool NoBillingApprove
        {
            get
            {
                return _noBillingApprove;
            }
            set
            {
                if (_noBillingApprove != value)
                {
                    _noBillingApprove = value;
                    OnPropertyChanged("NoBillingApprove");
                }
            }
        }
    
        [DataMember]
        public bool IsClose
        {
            get
            {
                return _isClose;
            }
            set
            {
                if (_isClose != value)
                {
                    _isClose = value;
                    OnPropertyChanged("IsClose");
                }
            }
        }
    
        [DataMember]
        public string Remark
        {
            get
            {
                return _remark;
            }
            set
            {
                if (_remark != value)
                {
                    _remark = value;
                    OnPropertyChanged("Remark");
                }
            }
        }
    
        [DataMember]
        public string CallCenterAudioLink
        {
            get
            {
                return _callCenterAudioLink;
            }
            set
            {
                if (_callCenterAudioLink != value)
                {
                    _callCenterAudioLink = value;
                    OnPropertyChanged("CallCenterAudioLink");
                }
            }
        }
    
        [DataMember]
        public string AudioLink
        {
            get
            {
                return _audioLink;
            }
            set
            {
                if (_audioLink != value)
                {
                    _audioLink = value;
                    OnPropertyChanged("AudioLink");
                }
            }
        }
    
        [DataMember]
        public System.Nullable<System.DateTime> record_time
        {
            get
            {
                return _record_time;
            }
            set
            {
                if (_record_time != value)
                {
                    _record_time = value;
                    OnPropertyChanged("record_time");
                }
            }
        }
    
        [DataMember]
        public int? NoBillingReasonID
        {
            get
            {
                return _noBillingReasonID;
            }
            set
            {
                if (_noBillingReasonID != value)
                {
                    // When the reference is dropped here, FixupReasonsNoBilling runs with skipKeys
                    // false and sets NoBillingReasonID to null, re-entering this setter. The outer
                    // assignment that follows then overwrites that null. Example: key 3 with a
                    // linked reason of ID 3, set to 5: the reference is cleared, the nested write
                    // stores null, then the field ends as 5. Setting null also drops the
                    // reference, because a lifted int != null is true.
                    ChangeTracker.RecordOriginalValue("NoBillingReasonID", _noBillingReasonID);
                    if (!IsDeserializing)
                    {
                        if (ReasonsNoBilling != null && ReasonsNoBilling.ID != value)
                        {
                            ReasonsNoBilling = null;
                        }
                    }
                    _noBillingReasonID = value;
                    OnPropertyChanged("NoBillingReasonID");
                }
            }
        }
    
        [DataMember]
        public bool? IsNoDistribution
        {
            get
            {
                return _isNoDistribution;
            }
            set
            {
                if (_isNoDistribution != value)
                {
                    _isNoDistribution = value;
                    OnPropertyChanged("IsNoDistribution");
                }
            }
        }
    
        [DataMember]
        public string IsNoDistributionRemark
        {
            get
            {
                return _isNoDistributionRemark;
            }
            set
            {
                if (_isNoDistributionRemark != value)
                {
                    _isNoDistributionRemark = value;
                    OnPropertyChanged("IsNoDistributionRemark");
                }
            }
        }
    
        [DataMember]
        public int? NoDistributionReasonID
        {
            get
            {
                return _noDistributionReasonID;
            }
            set
            {
                if (_noDistributionReasonID != value)
                {
                    // Same shape as NoBillingReasonID: clearing a mismatched ReasonsNoDistribution
                    // reference makes its fixup write null into this key. The outer assignment
                    // below then stores the requested value last.
                    ChangeTracker.RecordOriginalValue("NoDistributionReasonID", _noDistributionReasonID);
                    if (!IsDeserializing)
                    {
                        if (ReasonsNoDistribution != null && ReasonsNoDistribution.ID != value)
                        {
                            ReasonsNoDistribution = null;
                        }
                    }
                    _noDistributionReasonID = value;
                    OnPropertyChanged("NoDistributionReasonID");
                }
            }
        }
    
        [DataMember]
        public bool? isDone
        {
            get
            {
                return _isDone;
            }
            set
            {
                if (_isDone != value)
                {
                    _isDone = value;
                    OnPropertyChanged("isDone");
                }
            }
        }
    
        [DataMember]
        public string ReshetCallUUID
        {
            get
            {
                return _reshetCallUUID;
            }
            set
            {
                if (_reshetCallUUID != value)
                {
                    _reshetCallUUID = value;
                    OnPropertyChanged("ReshetCallUUID");
                }
            }
        }

        #region Navigation Properties
    
        private Department _department;
        [DataMember]
        public Department Department
        {
            get
            {
                return _department;
            }
            set
            {
                // Reference equality is used, so assigning another instance with the same ID still
                // counts as a change. The previous value is captured before the field is replaced
                // so FixupDepartment can detach this call from it.
                if (!ReferenceEquals(_department, value))
                {
                    var previousValue = _department;
                    _department = value;
                    FixupDepartment(previousValue);
                    OnNavigationPropertyChanged("Department");
                }
            }
        }
    
        private ReasonsNoBilling _reasonsNoBilling;
        [DataMember]
        public ReasonsNoBilling ReasonsNoBilling
        {
            get
            {
                return _reasonsNoBilling;
            }
            set
            {
                // The previous reason is kept so FixupReasonsNoBilling can remove this call from
                // its Calls. The fixup also clears NoBillingReasonID when null is assigned.
                if (!ReferenceEquals(_reasonsNoBilling, value))
                {
                    var previousValue = _reasonsNoBilling;
                    _reasonsNoBilling = value;
                    FixupReasonsNoBilling(previousValue);
                    OnNavigationPropertyChanged("ReasonsNoBilling");
                }
            }
        }
    
        private ReasonsNoDistribution _reasonsNoDistribution;
        [DataMember]
        public ReasonsNoDistribution ReasonsNoDistribution
        {
            get
            {
                return _reasonsNoDistribution;
            }
            set
            {
                if (!ReferenceEquals(_reasonsNoDistribution, value))
                {
                    var previousValue = _reasonsNoDistribution;
                    _reasonsNoDistribution = value;
                    FixupReasonsNoDistribution(previousValue);
                    OnNavigationPropertyChanged("ReasonsNoDistribution");
                }
            }
        }
    
        private TrackableCollection<CallStep> _callSteps;
        [DataMember]
        public TrackableCollection<CallStep> CallSteps
        {
            get
            {
                // The collection is created on first read, so the getter never returns null.
                // FixupCallSteps is attached at the same moment, so every later Add or Remove sets
                // or clears the child's back reference.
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
                    // The whole collection can only be replaced while tracking is off, as during
                    // deserialization. A swap bypasses the per-item addition and removal recording
                    // that FixupCallSteps performs. The handler moves from the old instance to the
                    // new one, so only the current collection drives fixup. Assigning null is
                    // allowed; the next read creates a fresh empty collection.
                    if (ChangeTracker.ChangeTrackingEnabled)
                    {
                        throw new System.InvalidOperationException("Cannot set the FixupChangeTrackingCollection when ChangeTracking is enabled");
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
    
        private TrackableCollection<DistributionsList> _distributionsLists;
        [DataMember]
        public TrackableCollection<DistributionsList> DistributionsLists
        {
            get
            {
                // Lazily created like CallSteps; FixupDistributionsLists is attached so each list
                // added here gets its Call set to this call.
                if (_distributionsLists == null)
                {
                    _distributionsLists = new TrackableCollection<DistributionsList>();
                    _distributionsLists.CollectionChanged += FixupDistributionsLists;
                }
                return _distributionsLists;
            }
            set
            {
                if (!ReferenceEquals(_distributionsLists, value))
                {
                    // Replacement is refused while tracking is on for the same reason as in
                    // CallSteps. The event handler is unhooked from the outgoing collection so it
                    // no longer alters this call.
                    if (ChangeTracker.ChangeTrackingEnabled)
                    {
                        throw new System.InvalidOperationException("Cannot set the FixupChangeTrackingCollection when ChangeTracking is enabled");
                    }
                    if (_distributionsLists != null)
                    {
                        _distributionsLists.CollectionChanged -= FixupDistributionsLists;
                    }
                    _distributionsLists = value;
                    if (_distributionsLists != null)
                    {
                        _distributionsLists.CollectionChanged += FixupDistributionsLists;
                    }
                    OnNavigationPropertyChanged("DistributionsLists");
                }
            }
        }
    
        private TrackableCollection<MessagesQueue> _messagesQueues;
        [DataMember]
        public TrackableCollection<MessagesQueue> MessagesQueues
        {
            get
            {
                // Created on first read with FixupMessagesQueues attached, so a queue entry added
                // through this collection points back at this call.
                if (_messagesQueues == null)
                {
                    _messagesQueues = new TrackableCollection<MessagesQueue>();
                    _messagesQueues.CollectionChanged += FixupMessagesQueues;
                }
                return _messagesQueues;
            }
            set
            {
                if (!ReferenceEquals(_messagesQueues, value))
                {
                    // Same replacement rule as the other collections; when null is assigned, the
                    // handler is only removed, and the next read builds a new empty collection.
                    if (ChangeTracker.ChangeTrackingEnabled)
                    {
                        throw new System.InvalidOperationException("Cannot set the FixupChangeTrackingCollection when ChangeTracking is enabled");
                    }
                    if (_messagesQueues != null)
                    {
                        _messagesQueues.CollectionChanged -= FixupMessagesQueues;
                    }
                    _messagesQueues = value;
                    if (_messagesQueues != null)
                    {
                        _messagesQueues.CollectionChanged += FixupMessagesQueues;
                    }
                    OnNavigationPropertyChanged("MessagesQueues");
                }
            }
        }
    
        private User _user;
        [DataMember]
        public User User
        {
            get
            {
                return _user;
            }
            set
            {
                // The previous user is kept for FixupUser, which removes this call from that
                // user's Calls and copies the new user's ID into UserID.
                if (!ReferenceEquals(_user, value))
                {
                    var previousValue = _user;
                    _user = value;
                    FixupUser(previousValue);
                    OnNavigationPropertyChanged("User");
                }
            }
        }

        #endregion
    
    #region ChangeTracking
    
        /// <summary>
        /// A property change moves an Unchanged or Modified entity to Modified. Added stays Added,
        /// since the object is still new, and Deleted stays Deleted so an edit cannot revive it.
        /// This method itself does not check ChangeTrackingEnabled before setting the state.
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
        /// Reference and collection changes only raise PropertyChanged and never change the state
        /// directly. A key that the fixup copies from the new reference goes through its scalar
        /// setter and so marks the entity Modified.
        /// </summary>
        protected virtual void OnNavigationPropertyChanged(String propertyName)
        {
            if (_propertyChanged != null)
            {
                _propertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    
        /// <summary>
        /// The event is implemented explicitly, so subscribers must reach it through an
        /// INotifyPropertyChanged reference. The accessors forward to the private _propertyChanged
        /// delegate that both notification methods invoke.
        /// </summary>
        event PropertyChangedEventHandler INotifyPropertyChanged.PropertyChanged
        {
            add { _propertyChanged += value; }
            remove { _propertyChanged -= value; }
        }
        private event PropertyChangedEventHandler _propertyChanged;
    
        /// <summary>
        /// The tracker is a DataMember, so its state and recorded originals travel with the entity.
        /// It is created on first read, and the setter moves the ObjectStateChanging subscription
        /// to the new tracker. Assigning null is allowed; the next read creates a fresh tracker.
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
        private ObjectChangeTracker _changeTracker;
    
        /// <summary>
        /// Moving to Deleted detaches the call from every related object, so parents no longer list
        /// it and children no longer point at it.
        /// </summary>
        private void HandleObjectStateChanging(object sender, ObjectStateChangingEventArgs e)
        {
            if (e.NewState == ObjectState.Deleted)
            {
                ClearNavigationProperties();
            }
        }
    #endregion
    
    #region Association Fixup
    
        /// <summary>
        /// True only between the serializer's OnDeserializing and OnDeserialized callbacks. While
        /// it is true, the key setters, the reference fixups and the collection handlers leave
        /// related objects untouched.
        /// </summary>
        protected bool IsDeserializing { get; private set; }
    
        /// <summary>
        /// Runs before the serializer assigns any DataMember. The property setters it then calls
        /// skip fixup and key reconciliation, because the graph is only partly built at that point.
        /// </summary>
        [OnDeserializing]
        public void OnDeserializingMethod(StreamingContext context)
        {
            IsDeserializing = true;
        }
    
        /// <summary>
        /// Runs after every member is set. Switching tracking on here means a deserialized call
        /// starts recording changes immediately, and it also blocks collection replacement from
        /// then on.
        /// </summary>
        [OnDeserialized]
        public void OnDeserializedMethod(StreamingContext context)
        {
            IsDeserializing = false;
            ChangeTracker.ChangeTrackingEnabled = true;
        }
    
        /// <summary>
        /// Nulling each reference runs its fixup, removing this call from that parent's Calls.
        /// ReasonsNoBilling and ReasonsNoDistribution also null their keys. DepartmentID and UserID
        /// are plain ints, and their fixups have no null branch, so they keep their last values.
        /// The three collections are emptied through Clear.
        /// </summary>
        protected virtual void ClearNavigationProperties()
        {
            Department = null;
            ReasonsNoBilling = null;
            ReasonsNoDistribution = null;
            CallSteps.Clear();
            DistributionsLists.Clear();
            MessagesQueues.Clear();
            User = null;
        }
    
        private void FixupDepartment(Department previousValue)
        {
            if (IsDeserializing)
            {
                return;
            }
            // The call is detached from the old department first, so it never appears in two
            // departments' Calls at once.
            if (previousValue != null && previousValue.Calls.Contains(this))
            {
                previousValue.Calls.Remove(this);
            }
    
            
                // The membership check avoids adding the call twice when the department already
                // lists it. Copying Department.ID into DepartmentID goes through that setter,
                // which sees matching IDs and keeps the reference. Assigning null leaves
                // DepartmentID unchanged.
                if (Department != null)
                {
                    if (!Department.Calls.Contains(this))
                    {
                        Department.Calls.Add(this);
                    }
                    DepartmentID = Department.ID;
                }
    
            if (ChangeTracker.ChangeTrackingEnabled)
            {
                // If the stored original for "Department" is the very reference now assigned, the
                // navigation is back to where it started and the entry is removed. Otherwise
                // previousValue is handed to RecordOriginalValue.
                if (ChangeTracker.OriginalValues.ContainsKey("Department") 
                    && ChangeTracker.OriginalValues["Department"] == Department)
                {
                    ChangeTracker.OriginalValues.Remove("Department");                
                }
                else
                {
                    ChangeTracker.RecordOriginalValue("Department", previousValue);
                }
                // A newly linked department that is not yet tracking is told to start, so changes
                // across the connected graph are recorded together.
                if (Department != null && !Department.ChangeTracker.ChangeTrackingEnabled)
                {
                    Department.StartTracking();
                }
            }
        }
    
        /// <summary>
        /// skipKeys true keeps NoBillingReasonID when the reference is set to null; with the
        /// default false, the key is cleared to match. The parent moves from the old reason's Calls
        /// to the new one's exactly as in FixupDepartment.
        /// </summary>
        private void FixupReasonsNoBilling(ReasonsNoBilling previousValue, bool skipKeys = false)
        {
            if (IsDeserializing)
            {
                return;
            }
            if (previousValue != null && previousValue.Calls.Contains(this))
            {
                previousValue.Calls.Remove(this);
            }
    
            
                if (ReasonsNoBilling != null)
                {
                    if (!ReasonsNoBilling.Calls.Contains(this))
                    {
                        ReasonsNoBilling.Calls.Add(this);
                    }
                    NoBillingReasonID = ReasonsNoBilling.ID;
                }
                else if (!skipKeys)
                {
                    NoBillingReasonID = null;
                }
    
            // The same original-value bookkeeping as for Department: returning to the original
            // reason removes its entry, and any other change records previousValue under
            // "ReasonsNoBilling".
            if (ChangeTracker.ChangeTrackingEnabled)
            {
                if (ChangeTracker.OriginalValues.ContainsKey("ReasonsNoBilling") 
                    && ChangeTracker.OriginalValues["ReasonsNoBilling"] == ReasonsNoBilling)
                {
                    ChangeTracker.OriginalValues.Remove("ReasonsNoBilling");                
                }
                else
                {
                    ChangeTracker.RecordOriginalValue("ReasonsNoBilling", previousValue);
                }
                if (ReasonsNoBilling != null && !ReasonsNoBilling.ChangeTracker.ChangeTrackingEnabled)
                {
                    ReasonsNoBilling.StartTracking();
                }
            }
        }
    
        /// <summary>
        /// Mirrors FixupReasonsNoBilling for the no-distribution reason. It moves this call between
        /// the two reasons' Calls, copies the new ID, or clears NoDistributionReasonID on null
        /// unless skipKeys is true.
        /// </summary>
        private void FixupReasonsNoDistribution(ReasonsNoDistribution previousValue, bool skipKeys = false)
        {
            if (IsDeserializing)
            {
                return;
            }
            if (previousValue != null && previousValue.Calls.Contains(this))
            {
                previousValue.Calls.Remove(this);
            }
    
            
                if (ReasonsNoDistribution != null)
                {
                    if (!ReasonsNoDistribution.Calls.Contains(this))
                    {
                        ReasonsNoDistribution.Calls.Add(this);
                    }
                    NoDistributionReasonID = ReasonsNoDistribution.ID;
                }
                else if (!skipKeys)
                {
                    NoDistributionReasonID = null;
                }
    
            // The original-value entry is removed when the reference returns to its recorded
            // original, and written otherwise. A newly linked reason starts tracking if it was not
            // already.
            if (ChangeTracker.ChangeTrackingEnabled)
            {
                if (ChangeTracker.OriginalValues.ContainsKey("ReasonsNoDistribution") 
                    && ChangeTracker.OriginalValues["ReasonsNoDistribution"] == ReasonsNoDistribution)
                {
                    ChangeTracker.OriginalValues.Remove("ReasonsNoDistribution");                
                }
                else
                {
                    ChangeTracker.RecordOriginalValue("ReasonsNoDistribution", previousValue);
                }
                if (ReasonsNoDistribution != null && !ReasonsNoDistribution.ChangeTracker.ChangeTrackingEnabled)
                {
                    ReasonsNoDistribution.StartTracking();
                }
            }
        }
    
        /// <summary>
        /// Detaches from the previous user and attaches to the new one, then copies User.ID into
        /// UserID. As with Department, there is no null branch, so clearing User leaves UserID at
        /// its last value.
        /// </summary>
        private void FixupUser(User previousValue)
        {
            if (IsDeserializing)
            {
                return;
            }
            if (previousValue != null && previousValue.Calls.Contains(this))
            {
                previousValue.Calls.Remove(this);
            }
    
            
                if (User != null)
                {
                    if (!User.Calls.Contains(this))
                    {
                        User.Calls.Add(this);
                    }
                    UserID = User.ID;
                }
    
            // Original values for "User" are recorded or cleared by the same rule as the other
            // references, and a linked user not yet tracking is started.
            if (ChangeTracker.ChangeTrackingEnabled)
            {
                if (ChangeTracker.OriginalValues.ContainsKey("User") 
                    && ChangeTracker.OriginalValues["User"] == User)
                {
                    ChangeTracker.OriginalValues.Remove("User");                
                }
                else
                {
                    ChangeTracker.RecordOriginalValue("User", previousValue);
                }
                if (User != null && !User.ChangeTracker.ChangeTrackingEnabled)
                {
                    User.StartTracking();
                }
            }
        }
    
        /// <summary>
        /// Handles the CollectionChanged events of CallSteps. Each added step gets its Call set to
        /// this call; if tracking is on, the step is made to track too and the addition is recorded
        /// under "CallSteps".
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
                    item.Call = this;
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
    
            // A removed step's back reference is cleared only while it still points at this call.
            // A step that has already been assigned to another call therefore keeps its new
            // parent. The removal is recorded whenever tracking is on.
            if (e.OldItems != null)
            {
                foreach (CallStep item in e.OldItems)
                {
                    if (ReferenceEquals(item.Call, this))
                    {
                        item.Call = null;
                    }
                    if (ChangeTracker.ChangeTrackingEnabled)
                    {
                        ChangeTracker.RecordRemovalFromCollectionProperties("CallSteps", item);
                    }
                }
            }
        }
    
        /// <summary>
        /// Handles the CollectionChanged events of DistributionsLists the same way: added lists
        /// point back at this call and, under tracking, start tracking and are recorded as
        /// additions to "DistributionsLists".
        /// </summary>
        private void FixupDistributionsLists(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (IsDeserializing)
            {
                return;
            }
    
            if (e.NewItems != null)
            {
                foreach (DistributionsList item in e.NewItems)
                {
                    item.Call = this;
                    if (ChangeTracker.ChangeTrackingEnabled)
                    {
                        if (!item.ChangeTracker.ChangeTrackingEnabled)
                        {
                            item.StartTracking();
                        }
                        ChangeTracker.RecordAdditionToCollectionProperties("DistributionsLists", item);
                    }
                }
            }
    
            // Removed lists lose their Call only if it is still this call, and each removal is
            // recorded while tracking is on.
            if (e.OldItems != null)
            {
                foreach (DistributionsList item in e.OldItems)
                {
                    if (ReferenceEquals(item.Call, this))
                    {
                        item.Call = null;
                    }
                    if (ChangeTracker.ChangeTrackingEnabled)
                    {
                        ChangeTracker.RecordRemovalFromCollectionProperties("DistributionsLists", item);
                    }
                }
            }
        }
    
        /// <summary>
        /// Handles the CollectionChanged events of MessagesQueues: new entries get this call as
        /// their Call and, under tracking, are started and recorded as additions to
        /// "MessagesQueues".
        /// </summary>
        private void FixupMessagesQueues(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (IsDeserializing)
            {
                return;
            }
    
            if (e.NewItems != null)
            {
                foreach (MessagesQueue item in e.NewItems)
                {
                    item.Call = this;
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
    
            // An entry's back reference is cleared only if it still names this call, so an entry
            // moved elsewhere first is not disturbed. The removal is recorded when tracking is
            // enabled.
            if (e.OldItems != null)
            {
                foreach (MessagesQueue item in e.OldItems)
                {
                    if (ReferenceEquals(item.Call, this))
                    {
                        item.Call = null;
                    }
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
