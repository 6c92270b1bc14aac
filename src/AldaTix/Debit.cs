/*
 * A serializable entity for one debit record: charge, period, customer, product, payment-method,
 * amount and free-period fields, plus an optional link to an idxBank. Each scalar setter ignores
 * an unchanged value. Otherwise it stores the value and calls OnPropertyChanged, which marks the
 * attached ObjectChangeTracker Modified unless it is Added or Deleted, and raises PropertyChanged.
 * The idxBank reference and the SO_BankID string are kept in step both ways by FixupidxBank and
 * the SO_BankID setter. The serialization callbacks suspend that fixup while members are read and
 * switch change tracking on afterwards.
 */
namespace AldaTix
{
    using System;
    using System.ComponentModel;
    using System.Runtime.Serialization;
    using System.Collections.Generic;

    /// <summary>
    /// KnownType lets the data contract serializer accept idxBank instances in the idxBank member.
    /// IsReference=true writes each Debit once and refers back to it, so the cycle through the
    /// bank's Debits collection does not recurse endlessly.
    /// </summary>
    [KnownType(typeof(idxBank))]
    [DataContract(IsReference=true)]
    public class Debit : IObjectWithChangeTracker, INotifyPropertyChanged
    {
        #region Primitive Properties
    
        [DataMember]
        public int ChargeNumber
        {
            get { return _chargeNumber; }
            set
            {
                if (_chargeNumber != value)
                {
                    // ChargeNumber acts as the object's key, so it may change only while tracking
                    // is off or the object is still Added. A new object can go from 5 to 7 freely,
                    // but a loaded one with tracking enabled throws. The guard sits inside the
                    // inequality check, so assigning the current value never throws.
                    if (ChangeTracker.ChangeTrackingEnabled && ChangeTracker.State != ObjectState.Added)
                    {
                        throw new InvalidOperationException("The property 'ChargeNumber' is part of the object's key and cannot be changed. Changes to key properties can only be made when the object is not being tracked or is in the Added state.");
                    }
                    _chargeNumber = value;
                    // For an Added object this only notifies. The state stays Added, because
                    // OnPropertyChanged leaves Added and Deleted alone.
                    OnPropertyChanged("ChargeNumber");
                }
            }
        }
        private int _chargeNumber;
    
        [DataMember]
        public int Month
        {
            get { return _month; }
            set
            {
                if (_month != value)
                {
                    _month = value;
                    OnPropertyChanged("Month");
                }
            }
        }
        private int _month;
    
        [DataMember]
        public int Year
        {
            get { return _year; }
            set
            {
                if (_year != value)
                {
                    _year = value;
                    OnPropertyChanged("Year");
                }
            }
        }
        private int _year;
    
        [DataMember]
        public int CustomerID
        {
            get { return _customerID; }
            set
            {
                if (_customerID != value)
                {
                    _customerID = value;
                    OnPropertyChanged("CustomerID");
                }
            }
        }
        private int _customerID;
    
        [DataMember]
        public string CustomerCode
        {
            get { return _customerCode; }
            set
            {
                // String != compares text, so assigning an equal string from another instance
                // raises nothing. Null and the empty string count as different, so switching
                // between them marks the object Modified.
                if (_customerCode != value)
                {
                    _customerCode = value;
                    OnPropertyChanged("CustomerCode");
                }
            }
        }
        private string _customerCode;
    
        [DataMember]
        public Nullable<int> BusinessCode
        {
            get { return _businessCode; }
            set
            {
                // The lifted != on Nullable<int> treats null and any number as different. Going
                // from null to 0 therefore counts as a change, while null to null does not.
                if (_businessCode != value)
                {
                    _businessCode = value;
                    OnPropertyChanged("BusinessCode");
                }
            }
        }
        private Nullable<int> _businessCode;
    
        [DataMember]
        public string CustomerName
        {
            get { return _customerName; }
            set
            {
                if (_customerName != value)
                {
                    _customerName = value;
                    OnPropertyChanged("CustomerName");
                }
            }
        }
        private string _customerName;
    
        [DataMember]
        public Nullable<System.DateTime> ChargeDate
        {
            get { return _chargeDate; }
            set
            {
                // Nullable DateTime equality compares ticks only. Two values with the same ticks
                // but a different Kind count as equal, so no change is recorded.
                if (_chargeDate != value)
                {
                    _chargeDate = value;
                    OnPropertyChanged("ChargeDate");
                }
            }
        }
        private Nullable<System.DateTime> _chargeDate;
    
        [DataMember]
        public int ProductID
        {
            get { return _productID; }
            set
            {
                if (_productID != value)
                {
                    _productID = value;
                    OnPropertyChanged("ProductID");
                }
            }
        }
        private int _productID;
    
        [DataMember]
        public string ProductName
        {
            get { return _productName; }
            set
            {
                if (_productName != value)
                {
                    _productName = value;
                    OnPropertyChanged("ProductName");
                }
            }
        }
        private string _productName;
    
        [DataMember]
        public Nullable<decimal> SumBvat
        {
            get { return _sumBvat; }
            set
            {
                // Decimal equality is numeric, so replacing 1.0m with 1.00m is not seen as a
                // change even though the scale differs.
                if (_sumBvat != value)
                {
                    _sumBvat = value;
                    OnPropertyChanged("SumBvat");
                }
            }
        }
        private Nullable<decimal> _sumBvat;
    
        [DataMember]
        public Nullable<decimal> SumAvat
        {
            get { return _sumAvat; }
            set
            {
                if (_sumAvat != value)
                {
                    _sumAvat = value;
                    OnPropertyChanged("SumAvat");
                }
            }
        }
        private Nullable<decimal> _sumAvat;
    
        [DataMember]
        public Nullable<System.DateTime> CollectionDate
        {
            get { return _collectionDate; }
            set
            {
                if (_collectionDate != value)
                {
                    _collectionDate = value;
                    OnPropertyChanged("CollectionDate");
                }
            }
        }
        private Nullable<System.DateTime> _collectionDate;
    
        [DataMember]
        public string CollectionDetails
        {
            get { return _collectionDetails; }
            set
            {
                if (_collectionDetails != value)
                {
                    _collectionDetails = value;
                    OnPropertyChanged("CollectionDetails");
                }
            }
        }
        private string _collectionDetails;
    
        [DataMember]
        public string Address
        {
            get { return _address; }
            set
            {
                if (_address != value)
                {
                    _address = value;
                    OnPropertyChanged("Address");
                }
            }
        }
        private string _address;
    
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
        public string City
        {
            get { return _city; }
            set
            {
                if (_city != value)
                {
                    _city = value;
                    OnPropertyChanged("City");
                }
            }
        }
        private string _city;
    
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
        public Nullable<int> PayWayID
        {
            get { return _payWayID; }
            set
            {
                if (_payWayID != value)
                {
                    _payWayID = value;
                    OnPropertyChanged("PayWayID");
                }
            }
        }
        private Nullable<int> _payWayID;
    
        [DataMember]
        public Nullable<int> Shotef
        {
            get { return _shotef; }
            set
            {
                if (_shotef != value)
                {
                    _shotef = value;
                    OnPropertyChanged("Shotef");
                }
            }
        }
        private Nullable<int> _shotef;
    
        [DataMember]
        public Nullable<int> CC_Type
        {
            get { return _cC_Type; }
            set
            {
                if (_cC_Type != value)
                {
                    _cC_Type = value;
                    OnPropertyChanged("CC_Type");
                }
            }
        }
        private Nullable<int> _cC_Type;
    
        [DataMember]
        public string CC_OwnerID
        {
            get { return _cC_OwnerID; }
            set
            {
                if (_cC_OwnerID != value)
                {
                    _cC_OwnerID = value;
                    OnPropertyChanged("CC_OwnerID");
                }
            }
        }
        private string _cC_OwnerID;
    
        [DataMember]
        public string CC_Owner
        {
            get { return _cC_Owner; }
            set
            {
                if (_cC_Owner != value)
                {
                    _cC_Owner = value;
                    OnPropertyChanged("CC_Owner");
                }
            }
        }
        private string _cC_Owner;
    
        [DataMember]
        public string CC_Number
        {
            get { return _cC_Number; }
            set
            {
                if (_cC_Number != value)
                {
                    _cC_Number = value;
                    OnPropertyChanged("CC_Number");
                }
            }
        }
        private string _cC_Number;
    
        [DataMember]
        public string CC_ExpirationDate
        {
            get { return _cC_ExpirationDate; }
            set
            {
                if (_cC_ExpirationDate != value)
                {
                    _cC_ExpirationDate = value;
                    OnPropertyChanged("CC_ExpirationDate");
                }
            }
        }
        private string _cC_ExpirationDate;
    
        [DataMember]
        public string SO_AccountID
        {
            get { return _sO_AccountID; }
            set
            {
                if (_sO_AccountID != value)
                {
                    _sO_AccountID = value;
                    OnPropertyChanged("SO_AccountID");
                }
            }
        }
        private string _sO_AccountID;
    
        [DataMember]
        public string SO_Account
        {
            get { return _sO_Account; }
            set
            {
                if (_sO_Account != value)
                {
                    _sO_Account = value;
                    OnPropertyChanged("SO_Account");
                }
            }
        }
        private string _sO_Account;
    
        [DataMember]
        public string SO_BankName
        {
            get { return _sO_BankName; }
            set
            {
                if (_sO_BankName != value)
                {
                    _sO_BankName = value;
                    OnPropertyChanged("SO_BankName");
                }
            }
        }
        private string _sO_BankName;
    
        [DataMember]
        public string SO_BankID
        {
            get { return _sO_BankID; }
            set
            {
                if (_sO_BankID != value)
                {
                    // SO_BankID is the only scalar setter that records its old value, because it
                    // mirrors the idxBank reference. The old value is recorded before anything
                    // below can reassign the field.
                    ChangeTracker.RecordOriginalValue("SO_BankID", _sO_BankID);
                    // While deserializing, SO_BankID and idxBank arrive separately in any order,
                    // so clearing the reference here would lose a bank that was already read.
                    if (!IsDeserializing)
                    {
                        // A reference to a bank whose ID differs from the new key is dropped.
                        // Example: the field is "A" with bank A attached and "B" is assigned.
                        // Setting idxBank to null runs FixupidxBank, which removes this debit from
                        // A's Debits. It then re-enters this setter with null, setting the field
                        // to null and notifying. Control then returns here.
                        if (idxBank != null && idxBank.ID != value)
                        {
                            idxBank = null;
                        }
                    }
                    // This assignment comes after the nested clear above, so the null written
                    // during that re-entry is overwritten and the field ends as the value passed
                    // in.
                    _sO_BankID = value;
                    OnPropertyChanged("SO_BankID");
                }
            }
        }
        private string _sO_BankID;
    
        [DataMember]
        public string SO_BranchID
        {
            get { return _sO_BranchID; }
            set
            {
                if (_sO_BranchID != value)
                {
                    _sO_BranchID = value;
                    OnPropertyChanged("SO_BranchID");
                }
            }
        }
        private string _sO_BranchID;
    
        [DataMember]
        public string Remark
        {
            get { return _remark; }
            set
            {
                if (_remark != value)
                {
                    _remark = value;
                    OnPropertyChanged("Remark");
                }
            }
        }
        private string _remark;
    
        [DataMember]
        public Nullable<bool> IsApprove
        {
            get { return _isApprove; }
            set
            {
                if (_isApprove != value)
                {
                    _isApprove = value;
                    OnPropertyChanged("IsApprove");
                }
            }
        }
        private Nullable<bool> _isApprove;
    
        [DataMember]
        public Nullable<bool> IsClose
        {
            get { return _isClose; }
            set
            {
                if (_isClose != value)
                {
                    _isClose = value;
                    OnPropertyChanged("IsClose");
                }
            }
        }
        private Nullable<bool> _isClose;
    
        [DataMember]
        public Nullable<bool> IsEdit
        {
            get { return _isEdit; }
            set
            {
                if (_isEdit != value)
                {
                    _isEdit = value;
                    OnPropertyChanged("IsEdit");
                }
            }
        }
        private Nullable<bool> _isEdit;
    
        [DataMember]
        public Nullable<double> SumQuantity
        {
            get { return _sumQuantity; }
            set
            {
                // The lifted != on Nullable<double> is true when both values are NaN. Assigning
                // NaN over NaN therefore notifies and marks the object Modified every time.
                if (_sumQuantity != value)
                {
                    _sumQuantity = value;
                    OnPropertyChanged("SumQuantity");
                }
            }
        }
        private Nullable<double> _sumQuantity;
    
        [DataMember]
        public Nullable<double> PriceForOne
        {
            get { return _priceForOne; }
            set
            {
                if (_priceForOne != value)
                {
                    _priceForOne = value;
                    OnPropertyChanged("PriceForOne");
                }
            }
        }
        private Nullable<double> _priceForOne;
    
        [DataMember]
        public Nullable<double> PriceFull
        {
            get { return _priceFull; }
            set
            {
                if (_priceFull != value)
                {
                    _priceFull = value;
                    OnPropertyChanged("PriceFull");
                }
            }
        }
        private Nullable<double> _priceFull;
    
        [DataMember]
        public Nullable<System.DateTime> FreeStartDate
        {
            get { return _freeStartDate; }
            set
            {
                if (_freeStartDate != value)
                {
                    _freeStartDate = value;
                    OnPropertyChanged("FreeStartDate");
                }
            }
        }
        private Nullable<System.DateTime> _freeStartDate;
    
        [DataMember]
        public Nullable<System.DateTime> FreeEndDate
        {
            get { return _freeEndDate; }
            set
            {
                if (_freeEndDate != value)
                {
                    _freeEndDate = value;
                    OnPropertyChanged("FreeEndDate");
                }
            }
        }
        private Nullable<System.DateTime> _freeEndDate;
    
        [DataMember]
        public Nullable<int> CountDaysFree
        {
            get { return _countDaysFree; }
            set
            {
                if (_countDaysFree != value)
                {
                    _countDaysFree = value;
                    OnPropertyChanged("CountDaysFree");
                }
            }
        }
        private Nullable<int> _countDaysFree;
    
        [DataMember]
        public Nullable<int> free_type_id
        {
            get { return _free_type_id; }
            set
            {
                if (_free_type_id != value)
                {
                    _free_type_id = value;
                    OnPropertyChanged("free_type_id");
                }
            }
        }
        private Nullable<int> _free_type_id;

        #endregion

        #region Navigation Properties
    
        [DataMember]
        public idxBank idxBank
        {
            get { return _idxBank; }
            set
            {
                // ReferenceEquals makes any different instance count as a change, even one with
                // the same ID. Fixup then runs for it, which moves this debit between the two
                // collections.
                if (!ReferenceEquals(_idxBank, value))
                {
                    var previousValue = _idxBank;
                    _idxBank = value;
                    // The old bank is passed along so FixupidxBank can remove this debit from its
                    // Debits collection before attaching to the new one.
                    FixupidxBank(previousValue);
                    // Unlike OnPropertyChanged, this does not change the tracker state. Any state
                    // change comes from FixupidxBank assigning SO_BankID.
                    OnNavigationPropertyChanged("idxBank");
                }
            }
        }
        private idxBank _idxBank;

        #endregion

        #region ChangeTracking
    
        protected virtual void OnPropertyChanged(String propertyName)
        {
            // The state moves from anything but Added or Deleted to Modified. This method does not
            // check ChangeTrackingEnabled, so the state update runs whatever that flag says.
            if (ChangeTracker.State != ObjectState.Added && ChangeTracker.State != ObjectState.Deleted)
            {
                ChangeTracker.State = ObjectState.Modified;
            }
            // The event field is null when there are no subscribers. Invoking it without this
            // check would throw.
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
        /// The event is implemented explicitly, so handlers can subscribe only through a reference
        /// typed as INotifyPropertyChanged.
        /// </summary>
        event PropertyChangedEventHandler INotifyPropertyChanged.PropertyChanged
        {
            add { _propertyChanged += value; }
            remove { _propertyChanged -= value; }
        }
        private event PropertyChangedEventHandler _propertyChanged;
        private ObjectChangeTracker _changeTracker;
    
        [DataMember]
        public ObjectChangeTracker ChangeTracker
        {
            get
            {
                // The tracker is created on first access and hooked to HandleObjectStateChanging.
                // The getter never returns null, even after the setter was given null.
                if (_changeTracker == null)
                {
                    _changeTracker = new ObjectChangeTracker();
                    _changeTracker.ObjectStateChanging += HandleObjectStateChanging;
                }
                return _changeTracker;
            }
            set
            {
                // The old tracker is unhooked first, so a later state change on it can no longer
                // clear this object's navigation properties. The replacement, if not null, is
                // hooked in its place.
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
    
        private void HandleObjectStateChanging(object sender, ObjectStateChangingEventArgs e)
        {
            // When the object moves to Deleted, its link is cleared. That runs fixup, which
            // removes it from the bank's Debits collection and sets SO_BankID to null.
            if (e.NewState == ObjectState.Deleted)
            {
                ClearNavigationProperties();
            }
        }
    
        #endregion
    
        #region Association Fixup
        /// <summary>
        /// This flag is true only between the two serialization callbacks below. FixupidxBank and
        /// the SO_BankID setter check it to avoid cross-updates while members are read.
        /// </summary>
        protected bool IsDeserializing { get; private set; }
    
        [OnDeserializing]
        public void OnDeserializingMethod(StreamingContext context)
        {
            // The flag is set before any member is assigned, so the setters called during reading
            // skip their fixup work.
            IsDeserializing = true;
        }
    
        [OnDeserialized]
        public void OnDeserializedMethod(StreamingContext context)
        {
            // Once every member is in place, normal fixup resumes. Tracking is then enabled on the
            // deserialized tracker, or on a new lazily created one if none arrived.
            IsDeserializing = false;
            ChangeTracker.ChangeTrackingEnabled = true;
        }
    
        protected virtual void ClearNavigationProperties()
        {
            // Assigning through the property, not the field, runs FixupidxBank, so the bank-side
            // collection and SO_BankID are updated as well.
            idxBank = null;
        }
    
        /// <summary>
        /// This keeps both sides of the link consistent after idxBank changes. When skipKeys is
        /// true and the new bank is null, SO_BankID keeps its current value instead of being
        /// cleared.
        /// </summary>
        private void FixupidxBank(idxBank previousValue, bool skipKeys = false)
        {
            // During deserialization the bank's collection and the key come from the stream as
            // they are, so nothing is adjusted.
            if (IsDeserializing)
            {
                return;
            }
    
            // The Contains check means a previous bank that no longer lists this debit is left
            // untouched.
            if (previousValue != null && previousValue.Debits.Contains(this))
            {
                previousValue.Debits.Remove(this);
            }
    
            if (idxBank != null)
            {
                // The bank's collection may already hold this debit, for example when the link was
                // made from the bank side, so it is added only if missing to avoid duplicates.
                if (!idxBank.Debits.Contains(this))
                {
                    idxBank.Debits.Add(this);
                }
                // The bank's ID is copied into the key. The SO_BankID setter then finds idxBank.ID
                // equal to the new value and keeps the reference, so there is no loop.
                SO_BankID = idxBank.ID;
            }
            else if (!skipKeys)
            {
                SO_BankID = null;
            }
    
            if (ChangeTracker.ChangeTrackingEnabled)
            {
                // Returning to the original bank removes the stored original, so the link no
                // longer counts as changed. Example: the original is bank A and B is assigned,
                // which records A. Assigning A again then finds A stored and removes the entry.
                if (ChangeTracker.OriginalValues.ContainsKey("idxBank")
                    && (ChangeTracker.OriginalValues["idxBank"] == idxBank))
                {
                    ChangeTracker.OriginalValues.Remove("idxBank");
                }
                else
                {
                    ChangeTracker.RecordOriginalValue("idxBank", previousValue);
                }
                // A newly attached bank that is not yet tracked starts tracking, so its own later
                // changes are recorded alongside this debit's.
                if (idxBank != null && !idxBank.ChangeTracker.ChangeTrackingEnabled)
                {
                    idxBank.StartTracking();
                }
            }
        }
        #endregion
    }
}
