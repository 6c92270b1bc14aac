/*
 * Holds one customer record as a serializable entity that tracks its own changes and keeps both
 * ends of its relationships in step. Each scalar setter ignores an equal value; otherwise it
 * stores the value and calls OnPropertyChanged, which marks the tracker Modified unless the entity
 * is Added or Deleted, then raises PropertyChanged. Each reference setter stores the new object
 * and passes the old one to a Fixup method. That method moves this customer between the related
 * objects' Customers collections, copies the related ID into the matching key property and records
 * original values. Collection properties are created on first read and wired to handlers that
 * point each added item at this customer and move each removed item away from it. While
 * IsDeserializing is set all of this fixup is skipped; once deserialized, tracking is switched on,
 * and from then on replacing a collection, or changing ID outside the Added state, throws.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using AldaTix;
namespace AldaTix
{
    #region Entities

    /// <summary>
    /// The KnownType list lets the data-contract serializer accept these related types wherever
    /// they appear in a customer's graph. IsReference=true makes it write each object once and
    /// refer back to it afterwards. The two-way links need that: a customer sits in a City's
    /// Customers while also holding that City. Without reference handling the graph could not be
    /// written without looping.
    /// </summary>
    [KnownType(typeof(Warning))]
    [KnownType(typeof(MessagesQueue))]
    [KnownType(typeof(CustomerPayWay))]
    [KnownType(typeof(WarningsByCustomer))]
    [DataContract(IsReference=true)]
    [KnownType(typeof(City))]
    [KnownType(typeof(Department))]
    [KnownType(typeof(BizCategory))]
    [KnownType(typeof(BusinessCategory))]
    [KnownType(typeof(VipContact))]
    [KnownType(typeof(CustomerProduct))]
    [KnownType(typeof(CustomerDistribution))]
    public class Customer: IObjectWithChangeTracker, INotifyPropertyChanged
    {
        #region Primitive Properties
    
        /// <summary>
        /// Part of the entity key. Re-assigning the same value is a no-op in every state. A
        /// different value is accepted while tracking is off or while the entity is Added. In any
        /// other tracked state it throws before the field or the state changes.
        /// </summary>
        [DataMember]
        public int ID
        {
            get { return _iD; }
            set
            {
                if (_iD != value)
                {
                    // Example: a deserialized customer with ID 12 and a state other than Added has
                    // tracking on, so setting 13 throws here. The same object built in memory with
                    // tracking off, or marked Added, stores 13 and raises ID.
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
        public Nullable<int> CustomerCode
        {
            get { return _customerCode; }
            set
            {
                // Nullable comparisons are lifted. Two nulls count as equal and raise nothing,
                // while null against any number, including 0, counts as a change.
                if (_customerCode != value)
                {
                    _customerCode = value;
                    OnPropertyChanged("CustomerCode");
                }
            }
        }
        private Nullable<int> _customerCode;
    
        [DataMember]
        public string Title
        {
            get { return _title; }
            set
            {
                // String != compares contents, not instances. Assigning an equal string from
                // another source therefore raises no event and leaves the state alone, while null
                // against an empty string counts as a change.
                if (_title != value)
                {
                    _title = value;
                    OnPropertyChanged("Title");
                }
            }
        }
        private string _title;
    
        [DataMember]
        public string Phone
        {
            get { return _phone; }
            set
            {
                if (_phone != value)
                {
                    _phone = value;
                    OnPropertyChanged("Phone");
                }
            }
        }
        private string _phone;
    
        [DataMember]
        public bool IsActive
        {
            get { return _isActive; }
            set
            {
                // Plain bool: only a real flip raises IsActive. Nothing else in this class reads
                // the flag.
                if (_isActive != value)
                {
                    _isActive = value;
                    OnPropertyChanged("IsActive");
                }
            }
        }
        private bool _isActive;
    
        [DataMember]
        public string Description
        {
            get { return _description; }
            set
            {
                if (_description != value)
                {
                    _description = value;
                    OnPropertyChanged("Description");
                }
            }
        }
        private string _description;
    
        [DataMember]
        public string AboutUs
        {
            get { return _aboutUs; }
            set
            {
                if (_aboutUs != value)
                {
                    _aboutUs = value;
                    OnPropertyChanged("AboutUs");
                }
            }
        }
        private string _aboutUs;
    
        [DataMember]
        public string More
        {
            get { return _more; }
            set
            {
                if (_more != value)
                {
                    _more = value;
                    OnPropertyChanged("More");
                }
            }
        }
        private string _more;
    
        [DataMember]
        public string SecureCode
        {
            get { return _secureCode; }
            set
            {
                if (_secureCode != value)
                {
                    _secureCode = value;
                    OnPropertyChanged("SecureCode");
                }
            }
        }
        private string _secureCode;
    
        /// <summary>
        /// Foreign key paired with the BizCategory reference; the key name differs from the type
        /// name. This setter and FixupBizCategory call each other, and the ID comparison below is
        /// what stops them from looping.
        /// </summary>
        [DataMember]
        public Nullable<int> BizCodeID
        {
            get { return _bizCodeID; }
            set
            {
                if (_bizCodeID != value)
                {
                    // The old key is handed to the tracker under "BizCodeID" before anything else
                    // changes. This happens even when the serializer is the caller.
                    ChangeTracker.RecordOriginalValue("BizCodeID", _bizCodeID);
                    // While deserializing, the loaded reference is left as it is. The key and the
                    // reference read from the stream are then both kept, and neither clears the
                    // other.
                    if (!IsDeserializing)
                    {
                        if (this.BizCategory != null)
                        {
                            // int against int? is lifted. Setting the key to null while a
                            // BizCategory is loaded therefore always counts as a mismatch and
                            // drops the reference.
                            if (this.BizCategory.ID != value)
                            {
                                // Clearing the reference runs FixupBizCategory. That removes this
                                // customer from the old category's Customers and sets BizCodeID to
                                // null by re-entering this setter. This outer call then stores the
                                // requested value, so the key ends at the new value.
                                this.BizCategory = null;
                            }
                        }
                    }
                    _bizCodeID = value;
                    OnPropertyChanged("BizCodeID");
                }
            }
        }
        private Nullable<int> _bizCodeID;
    
        [DataMember]
        public Nullable<System.DateTime> StartService
        {
            get { return _startService; }
            set
            {
                // Lifted DateTime comparison. Two nulls are equal, and two dates are compared by
                // DateTime equality, which looks at ticks and ignores Kind. A local and a UTC
                // value with the same ticks therefore raise nothing.
                if (_startService != value)
                {
                    _startService = value;
                    OnPropertyChanged("StartService");
                }
            }
        }
        private Nullable<System.DateTime> _startService;
    
        [DataMember]
        public Nullable<System.DateTime> EndService
        {
            get { return _endService; }
            set
            {
                if (_endService != value)
                {
                    _endService = value;
                    OnPropertyChanged("EndService");
                }
            }
        }
        private Nullable<System.DateTime> _endService;
    
        [DataMember]
        public string Street
        {
            get { return _street; }
            set
            {
                if (_street != value)
                {
                    _street = value;
                    OnPropertyChanged("Street");
                }
            }
        }
        private string _street;
    
        [DataMember]
        public Nullable<int> Building
        {
            get { return _building; }
            set
            {
                if (_building != value)
                {
                    _building = value;
                    OnPropertyChanged("Building");
                }
            }
        }
        private Nullable<int> _building;
    
        /// <summary>
        /// Foreign key paired with City. Any change here also hands the old key to the tracker,
        /// unlike the plain Nullable&lt;int&gt; fields such as ZipCode.
        /// </summary>
        [DataMember]
        public Nullable<int> CityID
        {
            get { return _cityID; }
            set
            {
                if (_cityID != value)
                {
                    ChangeTracker.RecordOriginalValue("CityID", _cityID);
                    if (!IsDeserializing)
                    {
                        if (this.City != null)
                        {
                            // A loaded City whose ID already equals the new value is kept.
                            // FixupCity copies City.ID into this property in exactly that way, so
                            // the reference setter and this key setter do not undo each other.
                            if (this.City.ID != value)
                            {
                                // Example: CityID goes 5 to 7 while City.ID is 5. City = null runs
                                // FixupCity, which removes this customer from the old City's
                                // Customers and re-enters this setter with null. That inner call
                                // records 5, stores null and raises CityID. Back here the field
                                // becomes 7 and CityID is raised again, so listeners see null and
                                // then 7.
                                this.City = null;
                            }
                        }
                    }
                    _cityID = value;
                    OnPropertyChanged("CityID");
                }
            }
        }
        private Nullable<int> _cityID;
    
        [DataMember]
        public Nullable<int> ZipCode
        {
            get { return _zipCode; }
            set
            {
                if (_zipCode != value)
                {
                    _zipCode = value;
                    OnPropertyChanged("ZipCode");
                }
            }
        }
        private Nullable<int> _zipCode;
    
        [DataMember]
        public string MailStreet
        {
            get { return _mailStreet; }
            set
            {
                if (_mailStreet != value)
                {
                    _mailStreet = value;
                    OnPropertyChanged("MailStreet");
                }
            }
        }
        private string _mailStreet;
    
        [DataMember]
        public Nullable<int> MailBuilding
        {
            get { return _mailBuilding; }
            set
            {
                if (_mailBuilding != value)
                {
                    _mailBuilding = value;
                    OnPropertyChanged("MailBuilding");
                }
            }
        }
        private Nullable<int> _mailBuilding;
    
        [DataMember]
        public Nullable<int> MailCityID
        {
            get { return _mailCityID; }
            set
            {
                // Same sequence as CityID, checked against MailCity. Dropping MailCity takes this
                // customer out of that City's Customers1 collection rather than Customers.
                if (_mailCityID != value)
                {
                    ChangeTracker.RecordOriginalValue("MailCityID", _mailCityID);
                    if (!IsDeserializing)
                    {
                        // MailCity is read without this. here; it is the same property, and the
                        // check and the null assignment go through its setter and FixupMailCity.
                        if (MailCity != null)
                        {
                            if (MailCity.ID != value)
                            {
                                MailCity = null;
                            }
                        }
                    }
                    _mailCityID = value;
                    OnPropertyChanged("MailCityID");
                }
            }
        }
        private Nullable<int> _mailCityID;
    
        [DataMember]
        public Nullable<int> MailZipCode
        {
            get { return _mailZipCode; }
            set
            {
                if (_mailZipCode != value)
                {
                    _mailZipCode = value;
                    OnPropertyChanged("MailZipCode");
                }
            }
        }
        private Nullable<int> _mailZipCode;
    
        [DataMember]
        public string WebSite
        {
            get { return _webSite; }
            set
            {
                if (_webSite != value)
                {
                    _webSite = value;
                    OnPropertyChanged("WebSite");
                }
            }
        }
        private string _webSite;
    
        [DataMember]
        public string Phone2
        {
            get { return _phone2; }
            set
            {
                if (_phone2 != value)
                {
                    _phone2 = value;
                    OnPropertyChanged("Phone2");
                }
            }
        }
        private string _phone2;
    
        [DataMember]
        public string Fax
        {
            get { return _fax; }
            set
            {
                if (_fax != value)
                {
                    _fax = value;
                    OnPropertyChanged("Fax");
                }
            }
        }
        private string _fax;
    
        [DataMember]
        public Nullable<int> BusinessCategoryID
        {
            get { return _businessCategoryID; }
            set
            {
                // Same pattern as CityID for BusinessCategory. An ID that no longer matches the
                // loaded category clears the reference before the new key is stored.
                if (_businessCategoryID != value)
                {
                    ChangeTracker.RecordOriginalValue("BusinessCategoryID", _businessCategoryID);
                    if (!IsDeserializing)
                    {
                        if (this.BusinessCategory != null)
                        {
                            // Example: BusinessCategoryID 3 to null with BusinessCategory.ID 3. 3
                            // != null is true, so the reference is cleared and the key ends null;
                            // only one value is stored, but CityID-style re-entry still raises the
                            // event.
                            if (this.BusinessCategory.ID != value)
                            {
                                this.BusinessCategory = null;
                            }
                        }
                    }
                    _businessCategoryID = value;
                    OnPropertyChanged("BusinessCategoryID");
                }
            }
        }
        private Nullable<int> _businessCategoryID;
    
        [DataMember]
        public string SubscriberNum
        {
            get { return _subscriberNum; }
            set
            {
                if (_subscriberNum != value)
                {
                    _subscriberNum = value;
                    OnPropertyChanged("SubscriberNum");
                }
            }
        }
        private string _subscriberNum;
    
        [DataMember]
        public string SalesContact
        {
            get { return _salesContact; }
            set
            {
                if (_salesContact != value)
                {
                    _salesContact = value;
                    OnPropertyChanged("SalesContact");
                }
            }
        }
        private string _salesContact;
    
        [DataMember]
        public string CustomerManager
        {
            get { return _customerManager; }
            set
            {
                if (_customerManager != value)
                {
                    _customerManager = value;
                    OnPropertyChanged("CustomerManager");
                }
            }
        }
        private string _customerManager;
    
        [DataMember]
        public string Email
        {
            get { return _email; }
            set
            {
                if (_email != value)
                {
                    _email = value;
                    OnPropertyChanged("Email");
                }
            }
        }
        private string _email;
    
        [DataMember]
        public string EndServiceRemark
        {
            get { return _endServiceRemark; }
            set
            {
                if (_endServiceRemark != value)
                {
                    _endServiceRemark = value;
                    OnPropertyChanged("EndServiceRemark");
                }
            }
        }
        private string _endServiceRemark;
    
        [DataMember]
        public Nullable<int> EndServiceReason
        {
            get { return _endServiceReason; }
            set
            {
                if (_endServiceReason != value)
                {
                    _endServiceReason = value;
                    OnPropertyChanged("EndServiceReason");
                }
            }
        }
        private Nullable<int> _endServiceReason;
    
        [DataMember]
        public Nullable<int> Priority
        {
            get { return _priority; }
            set
            {
                if (_priority != value)
                {
                    _priority = value;
                    OnPropertyChanged("Priority");
                }
            }
        }
        private Nullable<int> _priority;
    
        [DataMember]
        public Nullable<bool> BlockIsNoDistribution
        {
            get { return _blockIsNoDistribution; }
            set
            {
                // Nullable<bool> has three states. Moving from null to false counts as a change
                // and marks the entity Modified, even though neither value is true.
                if (_blockIsNoDistribution != value)
                {
                    _blockIsNoDistribution = value;
                    OnPropertyChanged("BlockIsNoDistribution");
                }
            }
        }
        private Nullable<bool> _blockIsNoDistribution;
    
        [DataMember]
        public string BuildingStr
        {
            get { return _buildingStr; }
            set
            {
                if (_buildingStr != value)
                {
                    _buildingStr = value;
                    OnPropertyChanged("BuildingStr");
                }
            }
        }
        private string _buildingStr;
    
        [DataMember]
        public string MailBuildingStr
        {
            get { return _mailBuildingStr; }
            set
            {
                if (_mailBuildingStr != value)
                {
                    _mailBuildingStr = value;
                    OnPropertyChanged("MailBuildingStr");
                }
            }
        }
        private string _mailBuildingStr;
    
        [DataMember]
        public Nullable<bool> SendInvoiceByEmail
        {
            get { return _sendInvoiceByEmail; }
            set
            {
                if (_sendInvoiceByEmail != value)
                {
                    _sendInvoiceByEmail = value;
                    OnPropertyChanged("SendInvoiceByEmail");
                }
            }
        }
        private Nullable<bool> _sendInvoiceByEmail;
    
        [DataMember]
        public Nullable<bool> IsVIP
        {
            get { return _isVIP; }
            set
            {
                if (_isVIP != value)
                {
                    _isVIP = value;
                    OnPropertyChanged("IsVIP");
                }
            }
        }
        private Nullable<bool> _isVIP;
    
        [DataMember]
        public Nullable<bool> IsMessageDeshVisible
        {
            get { return _isMessageDeshVisible; }
            set
            {
                if (_isMessageDeshVisible != value)
                {
                    _isMessageDeshVisible = value;
                    OnPropertyChanged("IsMessageDeshVisible");
                }
            }
        }
        private Nullable<bool> _isMessageDeshVisible;
    
        [DataMember]
        public string MessageForAdmin
        {
            get { return _messageForAdmin; }
            set
            {
                if (_messageForAdmin != value)
                {
                    _messageForAdmin = value;
                    OnPropertyChanged("MessageForAdmin");
                }
            }
        }
        private string _messageForAdmin;
    
        [DataMember]
        public Nullable<bool> DefaultForBilling
        {
            get { return _defaultForBilling; }
            set
            {
                if (_defaultForBilling != value)
                {
                    _defaultForBilling = value;
                    OnPropertyChanged("DefaultForBilling");
                }
            }
        }
        private Nullable<bool> _defaultForBilling;
    
        [DataMember]
        public Nullable<bool> IsReternFictive
        {
            get { return _isReternFictive; }
            set
            {
                if (_isReternFictive != value)
                {
                    _isReternFictive = value;
                    OnPropertyChanged("IsReternFictive");
                }
            }
        }
        private Nullable<bool> _isReternFictive;
    
        /// <summary>
        /// An ID with no navigation property in this class. Unlike CityID, it records no original
        /// value and touches no other object; it behaves as a plain scalar.
        /// </summary>
        [DataMember]
        public Nullable<int> UpdaterServiceID
        {
            get { return _updaterServiceID; }
            set
            {
                if (_updaterServiceID != value)
                {
                    _updaterServiceID = value;
                    OnPropertyChanged("UpdaterServiceID");
                }
            }
        }
        private Nullable<int> _updaterServiceID;
    
        [DataMember]
        public Nullable<bool> SendExcel
        {
            get { return _sendExcel; }
            set
            {
                if (_sendExcel != value)
                {
                    _sendExcel = value;
                    OnPropertyChanged("SendExcel");
                }
            }
        }
        private Nullable<bool> _sendExcel;
    
        [DataMember]
        public Nullable<bool> IsTrial
        {
            get { return _isTrial; }
            set
            {
                if (_isTrial != value)
                {
                    _isTrial = value;
                    OnPropertyChanged("IsTrial");
                }
            }
        }
        private Nullable<bool> _isTrial;
    
        [DataMember]
        public Nullable<System.DateTime> StartTrialPeriod
        {
            get { return _startTrialPeriod; }
            set
            {
                if (_startTrialPeriod != value)
                {
                    _startTrialPeriod = value;
                    OnPropertyChanged("StartTrialPeriod");
                }
            }
        }
        private Nullable<System.DateTime> _startTrialPeriod;
    
        [DataMember]
        public Nullable<System.DateTime> EndTrialPeriod
        {
            get { return _endTrialPeriod; }
            set
            {
                if (_endTrialPeriod != value)
                {
                    _endTrialPeriod = value;
                    OnPropertyChanged("EndTrialPeriod");
                }
            }
        }
        private Nullable<System.DateTime> _endTrialPeriod;
    
        /// <summary>
        /// TrialPeriodDays and TrialPeriodMinutes are stored independently. Nothing here derives
        /// one from the other or from StartTrialPeriod and EndTrialPeriod.
        /// </summary>
        [DataMember]
        public Nullable<int> TrialPeriodDays
        {
            get { return _trialPeriodDays; }
            set
            {
                if (_trialPeriodDays != value)
                {
                    _trialPeriodDays = value;
                    OnPropertyChanged("TrialPeriodDays");
                }
            }
        }
        private Nullable<int> _trialPeriodDays;
    
        [DataMember]
        public Nullable<int> TrialPeriodMinutes
        {
            get { return _trialPeriodMinutes; }
            set
            {
                if (_trialPeriodMinutes != value)
                {
                    _trialPeriodMinutes = value;
                    OnPropertyChanged("TrialPeriodMinutes");
                }
            }
        }
        private Nullable<int> _trialPeriodMinutes;
    
        [DataMember]
        public Nullable<double> TrialPeriodPercentUse
        {
            get { return _trialPeriodPercentUse; }
            set
            {
                // Lifted double comparison. NaN never equals itself, so assigning NaN while the
                // field already holds NaN still raises TrialPeriodPercentUse and marks the entity
                // Modified each time.
                if (_trialPeriodPercentUse != value)
                {
                    _trialPeriodPercentUse = value;
                    OnPropertyChanged("TrialPeriodPercentUse");
                }
            }
        }
        private Nullable<double> _trialPeriodPercentUse;
    
        [DataMember]
        public Nullable<double> TrialPeriodTotalMinutes
        {
            get { return _trialPeriodTotalMinutes; }
            set
            {
                if (_trialPeriodTotalMinutes != value)
                {
                    _trialPeriodTotalMinutes = value;
                    OnPropertyChanged("TrialPeriodTotalMinutes");
                }
            }
        }
        private Nullable<double> _trialPeriodTotalMinutes;
    
        [DataMember]
        public Nullable<int> CompanyID
        {
            get { return _companyID; }
            set
            {
                // CompanyID is another key-like number with no paired reference here. Setting it
                // changes only this field and the tracker's state.
                if (_companyID != value)
                {
                    _companyID = value;
                    OnPropertyChanged("CompanyID");
                }
            }
        }
        private Nullable<int> _companyID;
    
        [DataMember]
        public string CustomerKey
        {
            get { return _customerKey; }
            set
            {
                if (_customerKey != value)
                {
                    _customerKey = value;
                    OnPropertyChanged("CustomerKey");
                }
            }
        }
        private string _customerKey;
    
        [DataMember]
        public string ReshetCallTag
        {
            get { return _reshetCallTag; }
            set
            {
                if (_reshetCallTag != value)
                {
                    _reshetCallTag = value;
                    OnPropertyChanged("ReshetCallTag");
                }
            }
        }
        private string _reshetCallTag;
    
        [DataMember]
        public string VerificationCode
        {
            get { return _verificationCode; }
            set
            {
                // VerificationCode and VerificationCodeDate are set independently. Changing one
                // never updates or clears the other.
                if (_verificationCode != value)
                {
                    _verificationCode = value;
                    OnPropertyChanged("VerificationCode");
                }
            }
        }
        private string _verificationCode;
    
        [DataMember]
        public Nullable<System.DateTime> VerificationCodeDate
        {
            get { return _verificationCodeDate; }
            set
            {
                if (_verificationCodeDate != value)
                {
                    _verificationCodeDate = value;
                    OnPropertyChanged("VerificationCodeDate");
                }
            }
        }
        private Nullable<System.DateTime> _verificationCodeDate;

        #endregion

        #region Navigation Properties
    
        /// <summary>
        /// Reference to the customer's City. It is kept in step with CityID and with that City's
        /// Customers collection through FixupCity.
        /// </summary>
        [DataMember]
        public City City
        {
            get { return _city; }
            set
            {
                // Reference comparison. A different City object with the same ID still counts as a
                // change and runs the full fixup.
                if (!ReferenceEquals(_city, value))
                {
                    // The previous value is captured before the field is overwritten, so FixupCity
                    // can take this customer out of it. FixupCity reads the new value back through
                    // City.
                    var previousValue = _city;
                    _city = value;
                    FixupCity(previousValue);
                    // Raises PropertyChanged without marking the entity Modified. Only a key
                    // change made inside FixupCity goes through OnPropertyChanged and can mark it.
                    OnNavigationPropertyChanged("City");
                }
            }
        }
        private City _city;
    
        /// <summary>
        /// A second reference to the same City type, tied to MailCityID and City.Customers1. When
        /// City and MailCity point at one object, the customer appears in both of its collections.
        /// </summary>
        [DataMember]
        public City MailCity
        {
            get { return _mailCity; }
            set
            {
                if (!ReferenceEquals(_mailCity, value))
                {
                    var previousValue = _mailCity;
                    _mailCity = value;
                    FixupMailCity(previousValue);
                    OnNavigationPropertyChanged("MailCity");
                }
            }
        }
        private City _mailCity;
    
        [DataMember]
        public TrackableCollection<Department> Departments
        {
            get
            {
                // Created on first read and hooked to FixupDepartments at once. Items added to a
                // fresh collection are therefore fixed up like any other, and this getter never
                // returns null, even after the setter stored null.
                if (_departments == null)
                {
                    _departments = new TrackableCollection<Department>();
                    _departments.CollectionChanged += FixupDepartments;
                }
                return _departments;
            }
            set
            {
                if (!ReferenceEquals(_departments, value))
                {
                    // Replacing the whole collection is only allowed while tracking is off.
                    // Assigning the same instance is caught by the reference check above and never
                    // throws.
                    if (ChangeTracker.ChangeTrackingEnabled)
                    {
                        throw new InvalidOperationException("Cannot set the FixupChangeTrackingCollection when ChangeTracking is enabled");
                    }
                    // The handler moves from the old collection to the new one, so the detached
                    // collection no longer fixes this customer up. The setter does not walk either
                    // collection's items: none of them gets its Customer reference changed or a
                    // change recorded.
                    if (_departments != null)
                    {
                        _departments.CollectionChanged -= FixupDepartments;
                    }
                    _departments = value;
                    if (_departments != null)
                    {
                        _departments.CollectionChanged += FixupDepartments;
                    }
                    OnNavigationPropertyChanged("Departments");
                }
            }
        }
        private TrackableCollection<Department> _departments;
    
        [DataMember]
        public TrackableCollection<Warning> Warnings
        {
            // Same lazy creation and replacement rules as Departments, with FixupWarnings hooked
            // as the handler.
            get
            {
                if (_warnings == null)
                {
                    _warnings = new TrackableCollection<Warning>();
                    _warnings.CollectionChanged += FixupWarnings;
                }
                return _warnings;
            }
            set
            {
                if (!ReferenceEquals(_warnings, value))
                {
                    if (ChangeTracker.ChangeTrackingEnabled)
                    {
                        throw new InvalidOperationException("Cannot set the FixupChangeTrackingCollection when ChangeTracking is enabled");
                    }
                    if (_warnings != null)
                    {
                        _warnings.CollectionChanged -= FixupWarnings;
                    }
                    _warnings = value;
                    if (_warnings != null)
                    {
                        _warnings.CollectionChanged += FixupWarnings;
                    }
                    OnNavigationPropertyChanged("Warnings");
                }
            }
        }
        private TrackableCollection<Warning> _warnings;
    
        [DataMember]
        public BizCategory BizCategory
        {
            // Reference to a BizCategory. FixupBizCategory keeps it in step with BizCodeID and
            // with the category's Customers collection.
            get { return _bizCategory; }
            set
            {
                if (!ReferenceEquals(_bizCategory, value))
                {
                    var previousValue = _bizCategory;
                    _bizCategory = value;
                    FixupBizCategory(previousValue);
                    OnNavigationPropertyChanged("BizCategory");
                }
            }
        }
        private BizCategory _bizCategory;
    
        [DataMember]
        public BusinessCategory BusinessCategory
        {
            // Reference to a BusinessCategory. It is paired with BusinessCategoryID and with that
            // category's Customers collection.
            get { return _businessCategory; }
            set
            {
                if (!ReferenceEquals(_businessCategory, value))
                {
                    var previousValue = _businessCategory;
                    _businessCategory = value;
                    FixupBusinessCategory(previousValue);
                    OnNavigationPropertyChanged("BusinessCategory");
                }
            }
        }
        private BusinessCategory _businessCategory;
    
        [DataMember]
        public TrackableCollection<VipContact> VipContacts
        {
            // Lazily created with FixupVipContacts attached; once tracking is on, the only way to
            // change it is through Add, Remove and the like.
            get
            {
                if (_vipContacts == null)
                {
                    _vipContacts = new TrackableCollection<VipContact>();
                    _vipContacts.CollectionChanged += FixupVipContacts;
                }
                return _vipContacts;
            }
            set
            {
                if (!ReferenceEquals(_vipContacts, value))
                {
                    if (ChangeTracker.ChangeTrackingEnabled)
                    {
                        throw new InvalidOperationException("Cannot set the FixupChangeTrackingCollection when ChangeTracking is enabled");
                    }
                    if (_vipContacts != null)
                    {
                        _vipContacts.CollectionChanged -= FixupVipContacts;
                    }
                    _vipContacts = value;
                    if (_vipContacts != null)
                    {
                        _vipContacts.CollectionChanged += FixupVipContacts;
                    }
                    OnNavigationPropertyChanged("VipContacts");
                }
            }
        }
        private TrackableCollection<VipContact> _vipContacts;
    
        [DataMember]
        public TrackableCollection<CustomerProduct> CustomerProducts
        {
            // Same rules as the other collections; FixupCustomerProducts is attached whenever a
            // collection is created or assigned.
            get
            {
                if (_customerProducts == null)
                {
                    _customerProducts = new TrackableCollection<CustomerProduct>();
                    _customerProducts.CollectionChanged += FixupCustomerProducts;
                }
                return _customerProducts;
            }
            set
            {
                if (!ReferenceEquals(_customerProducts, value))
                {
                    if (ChangeTracker.ChangeTrackingEnabled)
                    {
                        throw new InvalidOperationException("Cannot set the FixupChangeTrackingCollection when ChangeTracking is enabled");
                    }
                    if (_customerProducts != null)
                    {
                        _customerProducts.CollectionChanged -= FixupCustomerProducts;
                    }
                    _customerProducts = value;
                    if (_customerProducts != null)
                    {
                        _customerProducts.CollectionChanged += FixupCustomerProducts;
                    }
                    OnNavigationPropertyChanged("CustomerProducts");
                }
            }
        }
        private TrackableCollection<CustomerProduct> _customerProducts;
    
        [DataMember]
        public TrackableCollection<CustomerDistribution> CustomerDistributions
        {
            // Same rules; FixupCustomerDistributions is moved from an old collection to a new one
            // on assignment.
            get
            {
                if (_customerDistributions == null)
                {
                    _customerDistributions = new TrackableCollection<CustomerDistribution>();
                    _customerDistributions.CollectionChanged += FixupCustomerDistributions;
                }
                return _customerDistributions;
            }
            set
            {
                if (!ReferenceEquals(_customerDistributions, value))
                {
                    if (ChangeTracker.ChangeTrackingEnabled)
                    {
                        throw new InvalidOperationException("Cannot set the FixupChangeTrackingCollection when ChangeTracking is enabled");
                    }
                    if (_customerDistributions != null)
                    {
                        _customerDistributions.CollectionChanged -= FixupCustomerDistributions;
                    }
                    _customerDistributions = value;
                    if (_customerDistributions != null)
                    {
                        _customerDistributions.CollectionChanged += FixupCustomerDistributions;
                    }
                    OnNavigationPropertyChanged("CustomerDistributions");
                }
            }
        }
        private TrackableCollection<CustomerDistribution> _customerDistributions;
    
        [DataMember]
        public TrackableCollection<WarningsByCustomer> WarningsByCustomers
        {
            // Same rules; WarningsByCustomers is distinct from Warnings and has its own handler
            // and tracker key.
            get
            {
                if (_warningsByCustomers == null)
                {
                    _warningsByCustomers = new TrackableCollection<WarningsByCustomer>();
                    _warningsByCustomers.CollectionChanged += FixupWarningsByCustomers;
                }
                return _warningsByCustomers;
            }
            set
            {
                if (!ReferenceEquals(_warningsByCustomers, value))
                {
                    if (ChangeTracker.ChangeTrackingEnabled)
                    {
                        throw new InvalidOperationException("Cannot set the FixupChangeTrackingCollection when ChangeTracking is enabled");
                    }
                    if (_warningsByCustomers != null)
                    {
                        _warningsByCustomers.CollectionChanged -= FixupWarningsByCustomers;
                    }
                    _warningsByCustomers = value;
                    if (_warningsByCustomers != null)
                    {
                        _warningsByCustomers.CollectionChanged += FixupWarningsByCustomers;
                    }
                    OnNavigationPropertyChanged("WarningsByCustomers");
                }
            }
        }
        private TrackableCollection<WarningsByCustomer> _warningsByCustomers;
    
        [DataMember]
        public TrackableCollection<MessagesQueue> MessagesQueues
        {
            // Same rules, with FixupMessagesQueues as the handler.
            get
            {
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
                    if (ChangeTracker.ChangeTrackingEnabled)
                    {
                        throw new InvalidOperationException("Cannot set the FixupChangeTrackingCollection when ChangeTracking is enabled");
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
        private TrackableCollection<MessagesQueue> _messagesQueues;
    
        [DataMember]
        public TrackableCollection<CustomerPayWay> CustomerPayWays
        {
            // The last collection property; same rules, with FixupCustomerPayWays as the handler.
            get
            {
                if (_customerPayWays == null)
                {
                    _customerPayWays = new TrackableCollection<CustomerPayWay>();
                    _customerPayWays.CollectionChanged += FixupCustomerPayWays;
                }
                return _customerPayWays;
            }
            set
            {
                if (!ReferenceEquals(_customerPayWays, value))
                {
                    if (ChangeTracker.ChangeTrackingEnabled)
                    {
                        throw new InvalidOperationException("Cannot set the FixupChangeTrackingCollection when ChangeTracking is enabled");
                    }
                    if (_customerPayWays != null)
                    {
                        _customerPayWays.CollectionChanged -= FixupCustomerPayWays;
                    }
                    _customerPayWays = value;
                    if (_customerPayWays != null)
                    {
                        _customerPayWays.CollectionChanged += FixupCustomerPayWays;
                    }
                    OnNavigationPropertyChanged("CustomerPayWays");
                }
            }
        }
        private TrackableCollection<CustomerPayWay> _customerPayWays;

        #endregion

        #region ChangeTracking
    
        #region INotifyPropertyChanged, INotifyPropertyChanging Members
        /// <summary>
        /// Backing delegate for the explicitly implemented PropertyChanged event. Both raise
        /// helpers skip raising when it is null.
        /// </summary>
        private PropertyChangedEventHandler _propertyChanged;
        /// <summary>
        /// Called by every scalar setter after the field is stored. Any state other than Added or
        /// Deleted becomes Modified, so a new entity stays Added and a deleted one stays Deleted
        /// whatever fields change later.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (ChangeTracker.State != ObjectState.Added && ChangeTracker.State != ObjectState.Deleted)
                ChangeTracker.State = ObjectState.Modified;
            if (_propertyChanged != null)
            {
                _propertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        /// <summary>
        /// Used by reference and collection properties. It leaves the state alone, because those
        /// changes are recorded by the fixup methods and by the key setters they drive.
        /// </summary>
        protected virtual void OnNavigationPropertyChanged(string propertyName)
        {
            if (_propertyChanged != null)
            {
                _propertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        /// <summary>
        /// Explicit interface implementation: Customer has no public PropertyChanged member.
        /// Subscribers, such as data binding, attach through an INotifyPropertyChanged reference.
        /// </summary>
        event PropertyChangedEventHandler INotifyPropertyChanged.PropertyChanged
        {
            add { _propertyChanged += value; }
            remove { _propertyChanged -= value; }
        }
        #endregion
    
        #region IObjectWithChangeTracker Members
    
        /// <summary>
        /// Serialized with the entity, so its state and recorded values travel with it. Whichever
        /// tracker is current has HandleObjectStateChanging subscribed, so moving to Deleted clears
        /// this customer's links.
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
                // The subscription moves with the tracker, so a replaced tracker no longer clears
                // this customer. Setting null leaves the field empty, and the next read creates a
                // new tracker.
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
        /// Acts only when the new state is Deleted. Every reference and collection is then cleared,
        /// so the deleted customer drops out of its related objects' collections.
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
        /// True only between the serializer's OnDeserializing and OnDeserialized calls. Every fixup
        /// and foreign-key setter checks it.
        /// </summary>
        protected bool IsDeserializing { get; private set; }

        /// <summary>
        /// The serializer calls this before any member is read. Every setter it drives then sees
        /// IsDeserializing true and skips fixup.
        /// </summary>
        [OnDeserializing]
        public void OnDeserializingMethod(StreamingContext context)
        {
            IsDeserializing = true;
        }

        /// <summary>
        /// Called after all members are read. From here setters fix up links again, and tracking is
        /// switched on whatever the deserialized tracker held.
        /// </summary>
        [OnDeserialized]
        public void OnDeserializedMethod(StreamingContext context)
        {
            IsDeserializing = false;
            // With tracking on, collection setters throw and ID can change only in the Added
            // state. Later fixups also record original values and collection additions and
            // removals.
            ChangeTracker.ChangeTrackingEnabled = true;
        }

        /// <summary>
        /// Called on deletion and can be extended by derived classes. Nulling each reference runs
        /// its fixup with skipKeys false. CityID, MailCityID, BizCodeID and BusinessCategoryID thus
        /// become null, and this customer leaves the related Customers or Customers1 collections.
        /// </summary>
        protected virtual void ClearNavigationProperties()
        {
            City = null;
            MailCity = null;
            // Collections are emptied with Clear. Each Fixup handler acts only on the items that
            // the collection reports in NewItems or OldItems.
            Departments.Clear();
            Warnings.Clear();
            BizCategory = null;
            BusinessCategory = null;
            VipContacts.Clear();
            CustomerProducts.Clear();
            CustomerDistributions.Clear();
            WarningsByCustomers.Clear();
            MessagesQueues.Clear();
            CustomerPayWays.Clear();
        }
    
        /// <summary>
        /// Reconciles everything after City has been reassigned. It detaches from the old City,
        /// attaches to the new one, syncs CityID, then updates the tracker's record of the original
        /// City. skipKeys, when true, leaves CityID alone if City became null.
        /// </summary>
        private void FixupCity(City previousValue, bool skipKeys = false)
        {
            // Skipped while deserializing, so reading City edits neither the City's Customers nor
            // CityID nor the tracker; the stream is taken as it stands.
            if (IsDeserializing)
            {
                return;
            }

            // Remove runs only when this customer is still listed, so a customer already taken out
            // of the old City's collection is not removed twice.
            if (previousValue != null && previousValue.Customers.Contains(this))
            {
                previousValue.Customers.Remove(this);
            }
    
            if (City != null)
            {
                // Contains keeps this customer from being listed twice when the reference is set
                // to a City that already holds it.
                if (!City.Customers.Contains(this))
                {
                    City.Customers.Add(this);
                }

                // Goes through the CityID setter. City.ID now equals the value, so that setter
                // keeps the reference. Example: a City with ID 9 replaces one with ID 5, and
                // CityID moves from 5 to 9. The 5 is recorded, and the entity is marked Modified
                // unless Added or Deleted.
                CityID = City.ID;
            }
            else if (!skipKeys)
            {
                // Only reached when City is null. With skipKeys true the key keeps its value; by
                // default it is cleared, which records the old key through the setter.
                CityID = null;
            }

            if (ChangeTracker.ChangeTrackingEnabled)
            {
                // Tracker bookkeeping runs only while tracking is on. If the tracker already holds
                // an original City equal to the new one, the change has been undone and the entry
                // is removed. Example: A to B records A; B back to A finds A stored and removes
                // it.
                if (ChangeTracker.OriginalValues.ContainsKey("City")
                    && ChangeTracker.OriginalValues["City"] == City)
                {
                    ChangeTracker.OriginalValues.Remove("City");
                }
                else
                {
                    ChangeTracker.RecordOriginalValue("City", previousValue);
                }
                // A newly linked City that is not yet tracked is started, so its own later changes
                // are recorded as well.
                if (City != null && !City.ChangeTracker.ChangeTrackingEnabled)
                {
                    City.StartTracking();
                }
            }
        }
    
        /// <summary>
        /// Same steps as FixupCity, applied to MailCity, MailCityID and City.Customers1. The
        /// tracker key "MailCity" keeps this reference's original value apart from City's.
        /// </summary>
        private void FixupMailCity(City previousValue, bool skipKeys = false)
        {
            if (IsDeserializing)
            {
                return;
            }

            // Customers1, not Customers: a City object lists mail-address customers separately
            // from street-address ones.
            if (previousValue != null && previousValue.Customers1.Contains(this))
            {
                previousValue.Customers1.Remove(this);
            }
    
            if (MailCity != null)
            {
                if (!MailCity.Customers1.Contains(this))
                {
                    MailCity.Customers1.Add(this);
                }

                // Re-enters the MailCityID setter. The IDs now match, so MailCity is kept and only
                // the key changes.
                MailCityID = MailCity.ID;
            }
            else if (!skipKeys)
            {
                MailCityID = null;
            }

            // The undo check compares the stored "MailCity" entry with the current MailCity.
            // Setting it back to its original removes the entry instead of recording again.
            if (ChangeTracker.ChangeTrackingEnabled)
            {
                if (ChangeTracker.OriginalValues.ContainsKey("MailCity")
                    && ChangeTracker.OriginalValues["MailCity"] == MailCity)
                {
                    ChangeTracker.OriginalValues.Remove("MailCity");
                }
                else
                {
                    ChangeTracker.RecordOriginalValue("MailCity", previousValue);
                }
                if (MailCity != null && !MailCity.ChangeTracker.ChangeTrackingEnabled)
                {
                    MailCity.StartTracking();
                }
            }
        }
    
        /// <summary>
        /// Same steps as FixupCity for BizCategory. The key written is BizCodeID, whose setter
        /// checks BizCategory.ID in turn.
        /// </summary>
        private void FixupBizCategory(BizCategory previousValue, bool skipKeys = false)
        {
            if (IsDeserializing)
            {
                return;
            }

            if (previousValue != null && previousValue.Customers.Contains(this))
            {
                previousValue.Customers.Remove(this);
            }
    
            if (BizCategory != null)
            {
                if (!BizCategory.Customers.Contains(this))
                {
                    BizCategory.Customers.Add(this);
                }

                // Example: BizCategory with ID 4 assigned while BizCodeID is null. The setter
                // records null, sees the matching ID, keeps the reference and stores 4.
                BizCodeID = BizCategory.ID;
            }
            else if (!skipKeys)
            {
                BizCodeID = null;
            }

            // "BizCategory" is the tracker key for the reference, separate from the "BizCodeID"
            // key the setter records.
            if (ChangeTracker.ChangeTrackingEnabled)
            {
                if (ChangeTracker.OriginalValues.ContainsKey("BizCategory")
                    && ChangeTracker.OriginalValues["BizCategory"] == BizCategory)
                {
                    ChangeTracker.OriginalValues.Remove("BizCategory");
                }
                else
                {
                    ChangeTracker.RecordOriginalValue("BizCategory", previousValue);
                }
                if (BizCategory != null && !BizCategory.ChangeTracker.ChangeTrackingEnabled)
                {
                    BizCategory.StartTracking();
                }
            }
        }
    
        /// <summary>
        /// Same steps for BusinessCategory, writing BusinessCategoryID and recording under
        /// "BusinessCategory".
        /// </summary>
        private void FixupBusinessCategory(BusinessCategory previousValue, bool skipKeys = false)
        {
            if (IsDeserializing)
            {
                return;
            }

            if (previousValue != null && previousValue.Customers.Contains(this))
            {
                previousValue.Customers.Remove(this);
            }
    
            if (BusinessCategory != null)
            {
                if (!BusinessCategory.Customers.Contains(this))
                {
                    BusinessCategory.Customers.Add(this);
                }

                BusinessCategoryID = BusinessCategory.ID;
            }
            else if (!skipKeys)
            {
                // Nulling the reference without skipKeys also nulls BusinessCategoryID;
                // ClearNavigationProperties relies on that to clear the key on deletion.
                BusinessCategoryID = null;
            }

            if (ChangeTracker.ChangeTrackingEnabled)
            {
                if (ChangeTracker.OriginalValues.ContainsKey("BusinessCategory")
                    && ChangeTracker.OriginalValues["BusinessCategory"] == BusinessCategory)
                {
                    ChangeTracker.OriginalValues.Remove("BusinessCategory");
                }
                else
                {
                    ChangeTracker.RecordOriginalValue("BusinessCategory", previousValue);
                }
                if (BusinessCategory != null && !BusinessCategory.ChangeTracker.ChangeTrackingEnabled)
                {
                    BusinessCategory.StartTracking();
                }
            }
        }
    
        /// <summary>
        /// Handler for the Departments collection's change events. NewItems are processed before
        /// OldItems, so in a replace the new department is attached before the old one is detached.
        /// </summary>
        private void FixupDepartments(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (IsDeserializing)
            {
                return;
            }
    
            if (e.NewItems != null)
            {
                foreach (Department item in e.NewItems)
                {
                    // Points the department back at this customer for every added item, whether or
                    // not tracking is on. What the department's own setter does in return is
                    // decided in Department.
                    item.Customer = this;
                    if (ChangeTracker.ChangeTrackingEnabled)
                    {
                        // An untracked item is started before the addition is recorded, so a
                        // department added to a tracked customer is tracked from then on.
                        if (!item.ChangeTracker.ChangeTrackingEnabled)
                        {
                            item.StartTracking();
                        }
                        ChangeTracker.RecordAdditionToCollectionProperties("Departments", item);
                    }
                } 
            }
    
            if (e.OldItems != null)
            {
                foreach (Department item in e.OldItems)
                {
                    // Clears the back-reference only when it still points here. An item already
                    // moved to another customer keeps its new link.
                    if (ReferenceEquals(item.Customer, this))
                    {
                        item.Customer = null;
                    }
                    if (ChangeTracker.ChangeTrackingEnabled)
                    {
                        // The removal is recorded whether or not the back-reference was cleared.
                        ChangeTracker.RecordRemovalFromCollectionProperties("Departments", item);
                    }
                }
            }
        }
    
        /// <summary>
        /// Same handling as FixupDepartments for Warnings: attach and record new items, then detach
        /// and record old ones.
        /// </summary>
        private void FixupWarnings(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (IsDeserializing)
            {
                return;
            }
    
            if (e.NewItems != null)
            {
                foreach (Warning item in e.NewItems)
                {
                    item.Customer = this;
                    if (ChangeTracker.ChangeTrackingEnabled)
                    {
                        if (!item.ChangeTracker.ChangeTrackingEnabled)
                        {
                            item.StartTracking();
                        }
                        ChangeTracker.RecordAdditionToCollectionProperties("Warnings", item);
                    }
                } 
            }
    
            if (e.OldItems != null)
            {
                foreach (Warning item in e.OldItems)
                {
                    // A warning whose Customer already points elsewhere is left linked there; only
                    // the removal from this collection is recorded.
                    if (ReferenceEquals(item.Customer, this))
                    {
                        item.Customer = null;
                    }
                    if (ChangeTracker.ChangeTrackingEnabled)
                    {
                        ChangeTracker.RecordRemovalFromCollectionProperties("Warnings", item);
                    }
                }
            }
        }
    
        /// <summary>
        /// Same handling for VipContacts; additions and removals are recorded under "VipContacts".
        /// </summary>
        private void FixupVipContacts(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (IsDeserializing)
            {
                return;
            }
    
            if (e.NewItems != null)
            {
                foreach (VipContact item in e.NewItems)
                {
                    // Each added contact gets this customer as its Customer, even if it came from
                    // another customer's collection.
                    item.Customer = this;
                    if (ChangeTracker.ChangeTrackingEnabled)
                    {
                        if (!item.ChangeTracker.ChangeTrackingEnabled)
                        {
                            item.StartTracking();
                        }
                        ChangeTracker.RecordAdditionToCollectionProperties("VipContacts", item);
                    }
                } 
            }
    
            if (e.OldItems != null)
            {
                foreach (VipContact item in e.OldItems)
                {
                    if (ReferenceEquals(item.Customer, this))
                    {
                        item.Customer = null;
                    }
                    if (ChangeTracker.ChangeTrackingEnabled)
                    {
                        ChangeTracker.RecordRemovalFromCollectionProperties("VipContacts", item);
                    }
                }
            }
        }
    
        /// <summary>
        /// Same handling for CustomerProducts, keyed "CustomerProducts" in the tracker.
        /// </summary>
        private void FixupCustomerProducts(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (IsDeserializing)
            {
                return;
            }
    
            if (e.NewItems != null)
            {
                foreach (CustomerProduct item in e.NewItems)
                {
                    item.Customer = this;
                    if (ChangeTracker.ChangeTrackingEnabled)
                    {
                        if (!item.ChangeTracker.ChangeTrackingEnabled)
                        {
                            // Starting tracking here means later edits to the product itself are
                            // recorded as well as its membership.
                            item.StartTracking();
                        }
                        ChangeTracker.RecordAdditionToCollectionProperties("CustomerProducts", item);
                    }
                } 
            }
    
            if (e.OldItems != null)
            {
                foreach (CustomerProduct item in e.OldItems)
                {
                    if (ReferenceEquals(item.Customer, this))
                    {
                        item.Customer = null;
                    }
                    if (ChangeTracker.ChangeTrackingEnabled)
                    {
                        ChangeTracker.RecordRemovalFromCollectionProperties("CustomerProducts", item);
                    }
                }
            }
        }
    
        /// <summary>
        /// Same handling for CustomerDistributions; the tracker key is the property name.
        /// </summary>
        private void FixupCustomerDistributions(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (IsDeserializing)
            {
                return;
            }
    
            if (e.NewItems != null)
            {
                foreach (CustomerDistribution item in e.NewItems)
                {
                    item.Customer = this;
                    if (ChangeTracker.ChangeTrackingEnabled)
                    {
                        if (!item.ChangeTracker.ChangeTrackingEnabled)
                        {
                            item.StartTracking();
                        }
                        ChangeTracker.RecordAdditionToCollectionProperties("CustomerDistributions", item);
                    }
                } 
            }
    
            if (e.OldItems != null)
            {
                foreach (CustomerDistribution item in e.OldItems)
                {
                    // The reference check keeps a distribution that was moved to another customer
                    // attached to that customer.
                    if (ReferenceEquals(item.Customer, this))
                    {
                        item.Customer = null;
                    }
                    if (ChangeTracker.ChangeTrackingEnabled)
                    {
                        ChangeTracker.RecordRemovalFromCollectionProperties("CustomerDistributions", item);
                    }
                }
            }
        }
    
        /// <summary>
        /// Same handling for WarningsByCustomers, separate from the Warnings collection and its
        /// "Warnings" key.
        /// </summary>
        private void FixupWarningsByCustomers(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (IsDeserializing)
            {
                return;
            }
    
            if (e.NewItems != null)
            {
                foreach (WarningsByCustomer item in e.NewItems)
                {
                    item.Customer = this;
                    if (ChangeTracker.ChangeTrackingEnabled)
                    {
                        if (!item.ChangeTracker.ChangeTrackingEnabled)
                        {
                            item.StartTracking();
                        }
                        ChangeTracker.RecordAdditionToCollectionProperties("WarningsByCustomers", item);
                    }
                } 
            }
    
            if (e.OldItems != null)
            {
                foreach (WarningsByCustomer item in e.OldItems)
                {
                    if (ReferenceEquals(item.Customer, this))
                    {
                        item.Customer = null;
                    }
                    if (ChangeTracker.ChangeTrackingEnabled)
                    {
                        ChangeTracker.RecordRemovalFromCollectionProperties("WarningsByCustomers", item);
                    }
                }
            }
        }
    
        /// <summary>
        /// Same handling for MessagesQueues; each queued message added here is pointed at this
        /// customer.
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
                    item.Customer = this;
                    if (ChangeTracker.ChangeTrackingEnabled)
                    {
                        // Only started if not already tracked, so an item that is already tracked
                        // is left as it is.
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
                    if (ReferenceEquals(item.Customer, this))
                    {
                        item.Customer = null;
                    }
                    if (ChangeTracker.ChangeTrackingEnabled)
                    {
                        ChangeTracker.RecordRemovalFromCollectionProperties("MessagesQueues", item);
                    }
                }
            }
        }
    
        /// <summary>
        /// Same handling for CustomerPayWays; both loops run on one event when it carries new and
        /// old items.
        /// </summary>
        private void FixupCustomerPayWays(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (IsDeserializing)
            {
                return;
            }
    
            if (e.NewItems != null)
            {
                foreach (CustomerPayWay item in e.NewItems)
                {
                    item.Customer = this;
                    if (ChangeTracker.ChangeTrackingEnabled)
                    {
                        if (!item.ChangeTracker.ChangeTrackingEnabled)
                        {
                            item.StartTracking();
                        }
                        ChangeTracker.RecordAdditionToCollectionProperties("CustomerPayWays", item);
                    }
                } 
            }
    
            if (e.OldItems != null)
            {
                foreach (CustomerPayWay item in e.OldItems)
                {
                    if (ReferenceEquals(item.Customer, this))
                    {
                        // Clears the pay way's Customer only if it is still this customer, so an
                        // item already moved to another customer keeps that link.
                        item.Customer = null;
                    }
                    if (ChangeTracker.ChangeTrackingEnabled)
                    {
                        // Recorded under "CustomerPayWays" only while tracking is on; with
                        // tracking off the removal changes only the back-reference.
                        ChangeTracker.RecordRemovalFromCollectionProperties("CustomerPayWays", item);
                    }
                }
            }
        }

        #endregion

        #endregion

    }
    
    #endregion
}
