/*
 * Defines two data-contract entities, Company and Contact, that keep their own change state so
 * they can be serialized, edited elsewhere and sent back with a record of what changed. Every
 * scalar setter compares the new value with the stored one, stores it, then calls
 * OnPropertyChanged, which moves the lazily created ChangeTracker to Modified (unless it is Added
 * or Deleted) and raises PropertyChanged. Contact also links to a Department and owns two child
 * collections, and its fixup methods keep both ends of each link and the DepartmentID foreign key
 * in step, logging changes to the tracker. The serialization callbacks turn fixup off while the
 * serializer fills fields, and turn tracking on once the object is complete. Key properties can be
 * changed only while tracking is off or the entity is in the Added state.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Collections.Generic;
using System.Collections.Specialized;
//-------------------------------------Class Company-------------------

namespace AldaTix
{
    /// <summary>
    /// Flat settings record holding mail, SMS, messaging and payment settings. It has no navigation
    /// properties, so ClearNavigationProperties is empty and only OnPropertyChanged affects its
    /// tracked state. IsReference = true makes DataContractSerializer keep object identity, so an
    /// instance that is reached twice in a graph is written once.
    /// </summary>
    [DataContract(IsReference = true)]
    public class Company: IObjectWithChangeTracker, INotifyPropertyChanged
    {
        /// <summary>
        /// Key value. Its setter is the only one in Company that can throw.
        /// </summary>
        private int _iD;

        [DataMember()]
        public int ID
        {
            get { return _iD;}
            set
            {
                // A value equal to the current one returns at once. Reassigning the same key never
                // throws and never marks the entity Modified.
                if (_iD != value)
                {
                    // Reading ChangeTracker here creates a tracker if none exists yet. A new
                    // tracker's ChangeTrackingEnabled comes from ObjectChangeTracker, so the guard
                    // depends on that default.
                    if (ChangeTracker.ChangeTrackingEnabled)
                    {
                        // Worked case: an entity that is tracked and not Added with ID 5 throws
                        // when set to 6. The same entity in the Added state accepts 6 and is still
                        // Added afterwards.
                        if (ChangeTracker.State != ObjectState.Added)
                        {
                            throw new InvalidOperationException("The property 'ID' is part of the object's key and cannot be changed. Changes to key properties can only be made when the object is not being tracked or is in the Added state.");
                        }
                    }
                    
                    _iD = value;
                    OnPropertyChanged("ID");
                }
            }
        }

        private string _name;

        [DataMember()]
        public string Name
        {
            get { return _name;}
            set
            {
                // For strings, != compares contents, so assigning an equal but separate string
                // neither raises PropertyChanged nor marks the entity Modified. Null and empty are
                // treated as different values.
                if (_name != value)
                {
                
                    _name = value;
                    OnPropertyChanged("Name");
                }
            }
        }

        private string _emailUserName;

        [DataMember()]
        public string EmailUserName
        {
            get { return _emailUserName;}
            set
            {
                if (_emailUserName != value)
                {
                
                    _emailUserName = value;
                    OnPropertyChanged("EmailUserName");
                }
            }
        }

        private string _emailPassword;

        [DataMember()]
        public string EmailPassword
        {
            get { return _emailPassword;}
            set
            {
                if (_emailPassword != value)
                {
                
                    _emailPassword = value;
                    OnPropertyChanged("EmailPassword");
                }
            }
        }

        private string _distributionName;

        [DataMember()]
        public string DistributionName
        {
            get { return _distributionName;}
            set
            {
                if (_distributionName != value)
                {
                
                    _distributionName = value;
                    OnPropertyChanged("DistributionName");
                }
            }
        }

        private string _adminEmail;

        [DataMember()]
        public string AdminEmail
        {
            get { return _adminEmail;}
            set
            {
                if (_adminEmail != value)
                {
                
                    _adminEmail = value;
                    OnPropertyChanged("AdminEmail");
                }
            }
        }

        private string _logoUrl;

        [DataMember()]
        public string LogoUrl
        {
            get { return _logoUrl;}
            set
            {
                if (_logoUrl != value)
                {
                
                    _logoUrl = value;
                    OnPropertyChanged("LogoUrl");
                }
            }
        }

        private string _verificationCodeSenderUser;

        [DataMember()]
        public string VerificationCodeSenderUser
        {
            get { return _verificationCodeSenderUser;}
            set
            {
                if (_verificationCodeSenderUser != value)
                {
                
                    _verificationCodeSenderUser = value;
                    OnPropertyChanged("VerificationCodeSenderUser");
                }
            }
        }

        private string _verificationCodeSenderPassword;

        [DataMember()]
        public string VerificationCodeSenderPassword
        {
            get { return _verificationCodeSenderPassword;}
            set
            {
                if (_verificationCodeSenderPassword != value)
                {
                
                    _verificationCodeSenderPassword = value;
                    OnPropertyChanged("VerificationCodeSenderPassword");
                }
            }
        }

        private string _verificationCodeSenderDescription;

        [DataMember()]
        public string VerificationCodeSenderDescription
        {
            get { return _verificationCodeSenderDescription;}
            set
            {
                if (_verificationCodeSenderDescription != value)
                {
                
                    _verificationCodeSenderDescription = value;
                    OnPropertyChanged("VerificationCodeSenderDescription");
                }
            }
        }

        private string _verificationCodeSenderEmail;

        [DataMember()]
        public string VerificationCodeSenderEmail
        {
            get { return _verificationCodeSenderEmail;}
            set
            {
                if (_verificationCodeSenderEmail != value)
                {
                
                    _verificationCodeSenderEmail = value;
                    OnPropertyChanged("VerificationCodeSenderEmail");
                }
            }
        }

        /// <summary>
        /// Nullable port. The lifted != treats null and null as equal and null and 25 as different,
        /// so clearing a set port counts as a change.
        /// </summary>
        private Nullable<int> _sMTPPort;

        [DataMember()]
        public Nullable<int> SMTPPort
        {
            get { return _sMTPPort;}
            set
            {
                // Moving from 25 to null, or from null to 25, raises PropertyChanged. Setting null
                // again when the port is already null does nothing.
                if (_sMTPPort != value)
                {
                
                    _sMTPPort = value;
                    OnPropertyChanged("SMTPPort");
                }
            }
        }

        private string _sMTPHost;

        [DataMember()]
        public string SMTPHost
        {
            get { return _sMTPHost;}
            set
            {
                if (_sMTPHost != value)
                {
                
                    _sMTPHost = value;
                    OnPropertyChanged("SMTPHost");
                }
            }
        }

        /// <summary>
        /// Three-valued flag: null, true and false are distinct, so changing null to false counts
        /// as a modification.
        /// </summary>
        private Nullable<bool> _enableSsl;

        [DataMember()]
        public Nullable<bool> EnableSsl
        {
            get { return _enableSsl;}
            set
            {
                if (_enableSsl != value)
                {
                
                    _enableSsl = value;
                    OnPropertyChanged("EnableSsl");
                }
            }
        }

        private string _sMSUser;

        [DataMember()]
        public string SMSUser
        {
            get { return _sMSUser;}
            set
            {
                if (_sMSUser != value)
                {
                
                    _sMSUser = value;
                    OnPropertyChanged("SMSUser");
                }
            }
        }

        private string _sMSPassword;

        [DataMember()]
        public string SMSPassword
        {
            get { return _sMSPassword;}
            set
            {
                if (_sMSPassword != value)
                {
                
                    _sMSPassword = value;
                    OnPropertyChanged("SMSPassword");
                }
            }
        }

        private string _sMSUser2;

        [DataMember()]
        public string SMSUser2
        {
            get { return _sMSUser2;}
            set
            {
                if (_sMSUser2 != value)
                {
                
                    _sMSUser2 = value;
                    OnPropertyChanged("SMSUser2");
                }
            }
        }

        private string _sMSPassword2;

        [DataMember()]
        public string SMSPassword2
        {
            get { return _sMSPassword2;}
            set
            {
                if (_sMSPassword2 != value)
                {
                
                    _sMSPassword2 = value;
                    OnPropertyChanged("SMSPassword2");
                }
            }
        }

        private string _queueServiceEmail;

        [DataMember()]
        public string QueueServiceEmail
        {
            get { return _queueServiceEmail;}
            set
            {
                if (_queueServiceEmail != value)
                {
                
                    _queueServiceEmail = value;
                    OnPropertyChanged("QueueServiceEmail");
                }
            }
        }

        private string _emailSender;

        [DataMember()]
        public string EmailSender
        {
            get { return _emailSender;}
            set
            {
                if (_emailSender != value)
                {
                
                    _emailSender = value;
                    OnPropertyChanged("EmailSender");
                }
            }
        }

        private string _emailSenderDescriptiom;

        [DataMember()]
        public string EmailSenderDescriptiom
        {
            get { return _emailSenderDescriptiom;}
            set
            {
                if (_emailSenderDescriptiom != value)
                {
                
                    _emailSenderDescriptiom = value;
                    OnPropertyChanged("EmailSenderDescriptiom");
                }
            }
        }

        /// <summary>
        /// Nullable port kept separately from SMTPPort. The two never read each other.
        /// </summary>
        private Nullable<int> _verificationCodeSMTPPort;

        [DataMember()]
        public Nullable<int> VerificationCodeSMTPPort
        {
            get { return _verificationCodeSMTPPort;}
            set
            {
                if (_verificationCodeSMTPPort != value)
                {
                
                    _verificationCodeSMTPPort = value;
                    OnPropertyChanged("VerificationCodeSMTPPort");
                }
            }
        }

        private string _verificationCodeSMTPHost;

        [DataMember()]
        public string VerificationCodeSMTPHost
        {
            get { return _verificationCodeSMTPHost;}
            set
            {
                if (_verificationCodeSMTPHost != value)
                {
                
                    _verificationCodeSMTPHost = value;
                    OnPropertyChanged("VerificationCodeSMTPHost");
                }
            }
        }

        /// <summary>
        /// Three-valued flag kept separately from EnableSsl, with the same null, true and false
        /// comparison rules.
        /// </summary>
        private Nullable<bool> _verificationCodeEnableSsl;

        [DataMember()]
        public Nullable<bool> VerificationCodeEnableSsl
        {
            get { return _verificationCodeEnableSsl;}
            set
            {
                if (_verificationCodeEnableSsl != value)
                {
                
                    _verificationCodeEnableSsl = value;
                    OnPropertyChanged("VerificationCodeEnableSsl");
                }
            }
        }

        private string _pelecardUrl;

        [DataMember()]
        public string PelecardUrl
        {
            get { return _pelecardUrl;}
            set
            {
                if (_pelecardUrl != value)
                {
                
                    _pelecardUrl = value;
                    OnPropertyChanged("PelecardUrl");
                }
            }
        }

        private string _pelecardTerminal;

        [DataMember()]
        public string PelecardTerminal
        {
            get { return _pelecardTerminal;}
            set
            {
                if (_pelecardTerminal != value)
                {
                
                    _pelecardTerminal = value;
                    OnPropertyChanged("PelecardTerminal");
                }
            }
        }

        private string _pelecardUser;

        [DataMember()]
        public string PelecardUser
        {
            get { return _pelecardUser;}
            set
            {
                if (_pelecardUser != value)
                {
                
                    _pelecardUser = value;
                    OnPropertyChanged("PelecardUser");
                }
            }
        }

        private string _pelecardPassword;

        [DataMember()]
        public string PelecardPassword
        {
            get { return _pelecardPassword;}
            set
            {
                if (_pelecardPassword != value)
                {
                
                    _pelecardPassword = value;
                    OnPropertyChanged("PelecardPassword");
                }
            }
        }

        private string _whatsappToken;

        [DataMember()]
        public string WhatsappToken
        {
            get { return _whatsappToken;}
            set
            {
                if (_whatsappToken != value)
                {
                
                    _whatsappToken = value;
                    OnPropertyChanged("WhatsappToken");
                }
            }
        }

        private string _whatsappCompanyID;

        [DataMember()]
        public string WhatsappCompanyID
        {
            get { return _whatsappCompanyID;}
            set
            {
                if (_whatsappCompanyID != value)
                {
                
                    _whatsappCompanyID = value;
                    OnPropertyChanged("WhatsappCompanyID");
                }
            }
        }

        private string _whatsappPhoneID;

        [DataMember()]
        public string WhatsappPhoneID
        {
            get { return _whatsappPhoneID;}
            set
            {
                if (_whatsappPhoneID != value)
                {
                
                    _whatsappPhoneID = value;
                    OnPropertyChanged("WhatsappPhoneID");
                }
            }
        }

        private string _whatsappMessageIntro;

        [DataMember()]
        public string WhatsappMessageIntro
        {
            get { return _whatsappMessageIntro;}
            set
            {
                if (_whatsappMessageIntro != value)
                {
                
                    _whatsappMessageIntro = value;
                    OnPropertyChanged("WhatsappMessageIntro");
                }
            }
        }

        #region Change Tracking

        /// <summary>
        /// Called by every scalar setter after the field is written. An entity that is Added stays
        /// Added and one that is Deleted stays Deleted, so an edit cannot turn a pending insert or
        /// delete into an update. Any other state becomes Modified. The state is set before the
        /// event is raised, so PropertyChanged handlers already see Modified.
        /// </summary>
        protected virtual void OnPropertyChanged(String propertyName)
        {
            if (ChangeTracker.State != ObjectState.Added && ChangeTracker.State != ObjectState.Deleted)
                ChangeTracker.State = ObjectState.Modified;
            if (_propertyChanged != null)
            {
                _propertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Used for reference and collection swaps. It raises the notification only and leaves
        /// ChangeTracker.State alone, because relationship changes are recorded through the
        /// tracker's original-value and collection records.
        /// </summary>
        protected virtual void OnNavigationPropertyChanged(String propertyName)
        {
            if (_propertyChanged != null)
            {
                _propertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Explicit interface implementation: callers must treat the entity as
        /// INotifyPropertyChanged to subscribe. The handlers are stored in the private
        /// _propertyChanged event.
        /// </summary>
        event PropertyChangedEventHandler INotifyPropertyChanged.PropertyChanged
        {
            add { _propertyChanged += value; }
            remove { _propertyChanged -= value; }
        }

        /// <summary>
        /// Holds the subscribed handlers. It is null until someone subscribes, hence the null
        /// checks before each raise.
        /// </summary>
        private event PropertyChangedEventHandler _propertyChanged;
        private ObjectChangeTracker _changeTracker;
        
        [DataMember()]
        public ObjectChangeTracker ChangeTracker 
        {
            // Lazy creation means reading ChangeTracker, which happens in OnPropertyChanged and in
            // the key setter, always gives a tracker. Each new tracker is wired to
            // HandleObjectStateChanging so that deletion clears relationships.
            get 
            {
                if (_changeTracker == null)
                {
                    _changeTracker = new ObjectChangeTracker();
                    _changeTracker.ObjectStateChanging += HandleObjectStateChanging;
                }
                return _changeTracker;
            }
            // The handler is removed from the old tracker before the swap, so state changes on a
            // tracker that was replaced no longer reach this entity. Assigning null is allowed,
            // and the next get then creates a fresh tracker.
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
        /// Reacts to the tracker's state change before it takes effect. Only a move to Deleted does
        /// anything: it detaches navigation properties so a deleted entity keeps no links.
        /// </summary>
        private void HandleObjectStateChanging(object sender, ObjectStateChangingEventArgs e)
        {
            if (e.NewState == ObjectState.Deleted)
            {
                ClearNavigationProperties();
            }
        }
        
        /// <summary>
        /// True only between the two serialization callbacks. Contact's fixup code and DepartmentID
        /// setter check it to skip relationship work while the serializer assigns fields in its own
        /// order.
        /// </summary>
        protected bool IsDeserializing { get; private set; }
        
        /// <summary>
        /// Runs before the serializer assigns any DataMember, so setters called during reading see
        /// IsDeserializing as true.
        /// </summary>
        [OnDeserializing]
        public void OnDeserializingMethod(StreamingContext context)
        {
            IsDeserializing = true;
        }
        
        /// <summary>
        /// Runs after all members are filled. Tracking is switched on here, so a received entity
        /// records later edits, and from then on its key can change only while it is Added.
        /// </summary>
        [OnDeserialized]
        public void OnDeserializedMethod(StreamingContext context)
        {
            IsDeserializing = false;
            ChangeTracker.ChangeTrackingEnabled = true;
        }
               
        /// <summary>
        /// Company has no relationships, so there is nothing to detach on delete.
        /// </summary>
        protected virtual void ClearNavigationProperties()
        {
        }
        #endregion
    
    }
    //------------------End of Class Company-------------------

    [KnownType(typeof(ContactMessagesQueue))]
    [DataContract(IsReference = true)]
    [KnownType(typeof(ContactAvailability))]
    [KnownType(typeof(Department))]
    public class Contact: IObjectWithChangeTracker, INotifyPropertyChanged
    {
        /// <summary>
        /// Key value, guarded like Company.ID. Changing it while tracked and not Added throws
        /// InvalidOperationException.
        /// </summary>
        private int _iD;

        [DataMember()]
        public int ID
        {
            get { return _iD;}
            set
            {
                if (_iD != value)
                {
                    if (ChangeTracker.ChangeTrackingEnabled)
                    {
                        if (ChangeTracker.State != ObjectState.Added)
                        {
                            throw new InvalidOperationException("The property 'ID' is part of the object's key and cannot be changed. Changes to key properties can only be made when the object is not being tracked or is in the Added state.");
                        }
                    }
                    
                    _iD = value;
                    OnPropertyChanged("ID");
                }
            }
        }

        /// <summary>
        /// Given name. The member name is spelled FirsName, and that exact string is also used as
        /// the PropertyChanged name.
        /// </summary>
        private string _firsName;

        [DataMember()]
        public string FirsName
        {
            get { return _firsName;}
            set
            {
                if (_firsName != value)
                {
                
                    _firsName = value;
                    OnPropertyChanged("FirsName");
                }
            }
        }

        private string _lastName;

        [DataMember()]
        public string LastName
        {
            get { return _lastName;}
            set
            {
                if (_lastName != value)
                {
                
                    _lastName = value;
                    OnPropertyChanged("LastName");
                }
            }
        }

        private string _phone;

        [DataMember()]
        public string Phone
        {
            get { return _phone;}
            set
            {
                if (_phone != value)
                {
                
                    _phone = value;
                    OnPropertyChanged("Phone");
                }
            }
        }

        private string _cellular;

        [DataMember()]
        public string Cellular
        {
            get { return _cellular;}
            set
            {
                if (_cellular != value)
                {
                
                    _cellular = value;
                    OnPropertyChanged("Cellular");
                }
            }
        }

        /// <summary>
        /// Non-nullable flag with a default of false. Only a real flip from true to false, or the
        /// reverse, marks the entity Modified.
        /// </summary>
        private bool _isActive;

        [DataMember()]
        public bool IsActive
        {
            get { return _isActive;}
            set
            {
                if (_isActive != value)
                {
                
                    _isActive = value;
                    OnPropertyChanged("IsActive");
                }
            }
        }

        /// <summary>
        /// Foreign key to Department, kept in step with the Department reference by this setter and
        /// by FixupDepartment.
        /// </summary>
        private int _departmentID;

        [DataMember()]
        public int DepartmentID
        {
            get { return _departmentID;}
            set
            {
                if (_departmentID != value)
                {
                    // The old key is passed to the tracker before the field is overwritten. Moving
                    // this call after the assignment would record the new value as the original.
                    ChangeTracker.RecordOriginalValue("DepartmentID", _departmentID);
                    // Skipped while deserializing, because the serializer may set DepartmentID and
                    // Department in either order. Comparing them halfway through could wrongly
                    // drop a reference that is about to match.
                    if (!IsDeserializing)
                    {
                        // If a loaded Department disagrees with the new key, the reference is
                        // dropped. Example: with Department.ID 3, setting DepartmentID to 7 nulls
                        // Department, and FixupDepartment then removes this contact from
                        // department 3's Contacts. Setting it to 3 keeps the reference.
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

        private string _job;

        [DataMember()]
        public string Job
        {
            get { return _job;}
            set
            {
                if (_job != value)
                {
                
                    _job = value;
                    OnPropertyChanged("Job");
                }
            }
        }

        private string _email;

        [DataMember()]
        public string Email
        {
            get { return _email;}
            set
            {
                if (_email != value)
                {
                
                    _email = value;
                    OnPropertyChanged("Email");
                }
            }
        }

        private string _fax;

        [DataMember()]
        public string Fax
        {
            get { return _fax;}
            set
            {
                if (_fax != value)
                {
                
                    _fax = value;
                    OnPropertyChanged("Fax");
                }
            }
        }

        /// <summary>
        /// Nullable integer. Null and a number compare as different, so clearing it is a change.
        /// </summary>
        private Nullable<int> _temporaryAvailability;

        [DataMember()]
        public Nullable<int> TemporaryAvailability
        {
            get { return _temporaryAvailability;}
            set
            {
                if (_temporaryAvailability != value)
                {
                
                    _temporaryAvailability = value;
                    OnPropertyChanged("TemporaryAvailability");
                }
            }
        }

        #region Associations
        
        /// <summary>
        /// Child collection, created on first read and hooked to FixupContactAvailabilities so that
        /// adds and removals update each item's Contact and the tracker.
        /// </summary>
        private TrackableCollection<ContactAvailability> _contactAvailabilities;

        [DataMember()]
        public TrackableCollection<ContactAvailability> ContactAvailabilities
        {
            get
            {
                if (_contactAvailabilities == null)
                {
                    _contactAvailabilities = new TrackableCollection<ContactAvailability>();
                    _contactAvailabilities.CollectionChanged += FixupContactAvailabilities;
                }
                return _contactAvailabilities;
            }
            // Swapping in a whole collection is allowed only while tracking is off, and the fixup
            // handler is moved to the new collection. Items already in the assigned collection do
            // not pass through FixupContactAvailabilities; only later adds and removals do.
            set
            {
                if (!ReferenceEquals(_contactAvailabilities, value))
                {
                    // Throws for any different instance while tracking is enabled. Assigning the
                    // same instance is caught first by the ReferenceEquals check and does nothing.
                    if (ChangeTracker.ChangeTrackingEnabled)
                    {
                        throw new InvalidOperationException("Cannot set the FixupChangeTrackingCollection when ChangeTracking is enabled");
                    }
                    
                    if (_contactAvailabilities != null)
                    {
                        _contactAvailabilities.CollectionChanged -= FixupContactAvailabilities;
                    }
                    _contactAvailabilities = value;
                    if (_contactAvailabilities != null)
                    {
                        _contactAvailabilities.CollectionChanged += FixupContactAvailabilities;
                    }
                    OnNavigationPropertyChanged("ContactAvailabilities");
                }
            }
        }
        
        /// <summary>
        /// Reference side of the DepartmentID foreign key. It may be null while DepartmentID still
        /// holds a value.
        /// </summary>
        private Department _department;

        [DataMember()]
        public Department Department
        {
            get
            {
                return _department;
            }
            set
            {
                // Reference comparison: a different Department object with the same ID still
                // counts as a change and runs the fixup.
                if (!ReferenceEquals(_department, value))
                {
                    // The previous department is captured before the field changes, so
                    // FixupDepartment can take this contact out of the old department's Contacts
                    // and record it as the original.
                    var previousValue = _department;
                    _department = value;
                    // The fixup runs after the field is updated, because it reads Department for
                    // the new side.
                    FixupDepartment(previousValue);
                    OnNavigationPropertyChanged("Department");
                }
            }
        }
        
        /// <summary>
        /// Second child collection, lazily created and hooked to FixupContactMessagesQueues. It
        /// follows the same rules as ContactAvailabilities.
        /// </summary>
        private TrackableCollection<ContactMessagesQueue> _contactMessagesQueues;

        [DataMember()]
        public TrackableCollection<ContactMessagesQueue> ContactMessagesQueues
        {
            get
            {
                if (_contactMessagesQueues == null)
                {
                    _contactMessagesQueues = new TrackableCollection<ContactMessagesQueue>();
                    _contactMessagesQueues.CollectionChanged += FixupContactMessagesQueues;
                }
                return _contactMessagesQueues;
            }
            set
            {
                // Same guard as ContactAvailabilities: replacing the collection instance throws
                // while tracking is enabled, and the handler is moved from the old instance to the
                // new one.
                if (!ReferenceEquals(_contactMessagesQueues, value))
                {
                    if (ChangeTracker.ChangeTrackingEnabled)
                    {
                        throw new InvalidOperationException("Cannot set the FixupChangeTrackingCollection when ChangeTracking is enabled");
                    }
                    
                    if (_contactMessagesQueues != null)
                    {
                        _contactMessagesQueues.CollectionChanged -= FixupContactMessagesQueues;
                    }
                    _contactMessagesQueues = value;
                    if (_contactMessagesQueues != null)
                    {
                        _contactMessagesQueues.CollectionChanged += FixupContactMessagesQueues;
                    }
                    OnNavigationPropertyChanged("ContactMessagesQueues");
                }
            }
        }

        #endregion
        #region Change Tracking

        /// <summary>
        /// Same state rules as Company.OnPropertyChanged: Added and Deleted are kept, and any other
        /// state becomes Modified before PropertyChanged is raised.
        /// </summary>
        protected virtual void OnPropertyChanged(String propertyName)
        {
            if (ChangeTracker.State != ObjectState.Added && ChangeTracker.State != ObjectState.Deleted)
                ChangeTracker.State = ObjectState.Modified;
            if (_propertyChanged != null)
            {
                _propertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Raised by the Department and collection setters. It does not touch ChangeTracker.State.
        /// </summary>
        protected virtual void OnNavigationPropertyChanged(String propertyName)
        {
            if (_propertyChanged != null)
            {
                _propertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        event PropertyChangedEventHandler INotifyPropertyChanged.PropertyChanged
        {
            add { _propertyChanged += value; }
            remove { _propertyChanged -= value; }
        }

        private event PropertyChangedEventHandler _propertyChanged;
        private ObjectChangeTracker _changeTracker;
        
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
        
        /// <summary>
        /// Invoked when the tracker is about to change state. A move to Deleted clears this
        /// contact's relationships through ClearNavigationProperties.
        /// </summary>
        private void HandleObjectStateChanging(object sender, ObjectStateChangingEventArgs e)
        {
            if (e.NewState == ObjectState.Deleted)
            {
                ClearNavigationProperties();
            }
        }
        
        /// <summary>
        /// Set by the serialization callbacks below. FixupDepartment, both collection fixups and
        /// the DepartmentID setter return early or skip work while it is true.
        /// </summary>
        protected bool IsDeserializing { get; private set; }
        
        [OnDeserializing]
        public void OnDeserializingMethod(StreamingContext context)
        {
            IsDeserializing = true;
        }
        
        /// <summary>
        /// After the graph is read, IsDeserializing drops back to false, so fixup code runs for
        /// edits from here on. Tracking is enabled, so those edits are recorded.
        /// </summary>
        [OnDeserialized]
        public void OnDeserializedMethod(StreamingContext context)
        {
            IsDeserializing = false;
            ChangeTracker.ChangeTrackingEnabled = true;
        }
               
        /// <summary>
        /// Runs when the contact moves to Deleted. Clearing each collection goes through its
        /// CollectionChanged handler. Setting Department to null goes through FixupDepartment,
        /// which removes this contact from the department's Contacts and records the old
        /// department.
        /// </summary>
        protected virtual void ClearNavigationProperties()
        {
            ContactAvailabilities.Clear();
            Department = null;
            ContactMessagesQueues.Clear();
        }
        #endregion
    
        // Fixup method for Department navigation property
        private void FixupDepartment(Department previousValue)
        {
            // While deserializing, both ends of each link are restored from the stream because
            // identity is preserved, so fixing them up here could duplicate entries.
            if (this.IsDeserializing)
            {
                return;
            }
            

            // The Contains check means a contact that is already missing from the old department's
            // collection causes no Remove call.
            if (previousValue != null && previousValue.Contacts.Contains(this))
            {
                previousValue.Contacts.Remove(this);
            }
            
            // Adds this contact to the new department only if it is not there yet, so repeated
            // assignment does not produce duplicates.
            if (Department != null)
            {
                if (!Department.Contacts.Contains(this))
                {
                    Department.Contacts.Add(this);
                }
                // Copies the department's key into the foreign key through the DepartmentID
                // setter. The IDs now match, so that setter does not null Department again; it
                // records the old key and raises PropertyChanged only when the key actually
                // differs.
                DepartmentID = Department.ID;
            }
            
            if (ChangeTracker.ChangeTrackingEnabled)
            {
                // Setting the reference back to its recorded original removes the record, so the
                // relationship no longer counts as changed. Example: if the entry holds department
                // A and the contact moves from B back to A, the entry is removed. Otherwise the
                // department being replaced is recorded.
                if (ChangeTracker.OriginalValues.ContainsKey("Department")
                    && ChangeTracker.OriginalValues["Department"] == Department)
                {
                    ChangeTracker.OriginalValues.Remove("Department");
                }
                else
                {
                    ChangeTracker.RecordOriginalValue("Department", previousValue);
                }
                // A department newly linked to a tracked contact is made to track as well, so its
                // own later changes are recorded too.
                if (Department != null && !Department.ChangeTracker.ChangeTrackingEnabled)
                {
                    Department.StartTracking();
                }
            }
        }
        
        // Fixup method for ContactAvailabilities navigation property
        private void FixupContactAvailabilities(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Handles both added and removed items from one CollectionChanged event. It does
            // nothing while deserializing, for the same reason as FixupDepartment.
            if (this.IsDeserializing)
            {
                return;
            }
            
            if (e.NewItems != null)
            {
                foreach (ContactAvailability item in e.NewItems)
                {
                    // Points each added item back at this contact. This keeps the item's reference
                    // in step with membership of this collection.
                    item.Contact = this;
                    
                    // When tracking is on, an untracked item is brought into tracking before the
                    // addition is recorded, so the item and the collection change are both
                    // captured.
                    if (ChangeTracker.ChangeTrackingEnabled)
                    {
                        if (!item.ChangeTracker.ChangeTrackingEnabled)
                        {
                            item.StartTracking();
                        }
                        
                        ChangeTracker.RecordAdditionToCollectionProperties("ContactAvailabilities", item);
                    }
                }
            }
            
            if (e.OldItems != null)
            {
                foreach (ContactAvailability item in e.OldItems)
                {
                    // Only clears the back reference if it still points here. An item that was
                    // already reassigned to another contact keeps that contact.
                    if (ReferenceEquals(item.Contact, this))
                    {
                        item.Contact = null;
                    }
                    
                    // Removals are recorded only while tracking is on. Items removed before
                    // tracking starts leave no record.
                    if (ChangeTracker.ChangeTrackingEnabled)
                    {
                        ChangeTracker.RecordRemovalFromCollectionProperties("ContactAvailabilities", item);
                    }
                }
            }
        }
    
    
        // Fixup method for ContactMessagesQueues navigation property
        private void FixupContactMessagesQueues(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Mirrors FixupContactAvailabilities for the ContactMessagesQueues collection: the
            // same deserialization skip, back-reference setting and tracker recording.
            if (this.IsDeserializing)
            {
                return;
            }
            
            if (e.NewItems != null)
            {
                foreach (ContactMessagesQueue item in e.NewItems)
                {
                    // Each added queue item is pointed at this contact, whatever contact it
                    // pointed to before.
                    item.Contact = this;
                    
                    if (ChangeTracker.ChangeTrackingEnabled)
                    {
                        if (!item.ChangeTracker.ChangeTrackingEnabled)
                        {
                            item.StartTracking();
                        }
                        
                        // The addition is recorded under the ContactMessagesQueues name, after the
                        // item itself has been put under tracking.
                        ChangeTracker.RecordAdditionToCollectionProperties("ContactMessagesQueues", item);
                    }
                }
            }
            
            if (e.OldItems != null)
            {
                foreach (ContactMessagesQueue item in e.OldItems)
                {
                    // As with availabilities, a removed item keeps a Contact reference that
                    // already points elsewhere. Only a reference to this contact is cleared.
                    if (ReferenceEquals(item.Contact, this))
                    {
                        item.Contact = null;
                    }
                    
                    if (ChangeTracker.ChangeTrackingEnabled)
                    {
                        // The removal is recorded under the ContactMessagesQueues name, and only
                        // while this contact is tracking.
                        ChangeTracker.RecordRemovalFromCollectionProperties("ContactMessagesQueues", item);
                    }
                }
            }
        }
    
    }
    //------------------End of Class Contact-------------------

}
