/*
 * Gives the entities a shared change-tracking base and declares the related entities that the
 * Customer, Contact, Call, CallStep, Question and Debit graphs link to. TrackedEntity owns a
 * lazily created ObjectChangeTracker and turns property sets into tracking work. Keys go through
 * SetKey, collection properties through GetCollection and SetCollection, and reference setters and
 * collection change events through FixupReference and FixupCollection. Those two keep both ends of
 * a link in step and record originals, additions and removals while tracking is on. When the
 * tracker moves to Deleted, ClearNavigationProperties drops the object's links through the same
 * paths. Deserialization suspends fixups until the graph is read, then switches tracking on.
 */
namespace AldaTix
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Runtime.Serialization;

    #region Tracked Entity Base

    /// <summary>
    /// The related types below hold only the keys, references and collections that the entity
    /// files call. The tracking members that those files each write out in full are kept here
    /// once, with the same rules: key changes only while untracked or Added, references and
    /// collections kept in step on both ends, changes recorded while tracking, links cleared on
    /// delete, tracking on after deserialization.
    /// </summary>
    [DataContract(IsReference = true)]
    public abstract class TrackedEntity : IObjectWithChangeTracker
    {
        /// <summary>
        /// ChangeTracker is a data member, so a graph sent across keeps its state and recorded
        /// changes. The getter creates a tracker on first use. This matters after deserialization,
        /// because DataContractSerializer runs no constructors or field initializers, so a tracker
        /// absent from the stream would otherwise stay null.
        /// </summary>
        [DataMember]
        public ObjectChangeTracker ChangeTracker
        {
            get
            {
                // Creation and subscription happen together, so any tracker this object creates
                // forwards its Deleted transition to HandleObjectStateChanging.
                if (_changeTracker == null)
                {
                    _changeTracker = new ObjectChangeTracker();
                    _changeTracker.ObjectStateChanging += HandleObjectStateChanging;
                }
                return _changeTracker;
            }
            set
            {
                // The old tracker is unsubscribed before it is replaced, so a detached tracker
                // moving to Deleted no longer clears this object's links. The new one, including
                // one the serializer assigns, is subscribed in its place. Null is accepted, and
                // the next read creates a fresh tracker.
                if (_changeTracker != null)
                {
                    _changeTracker.ObjectStateChanging -= HandleObjectStateChanging;
                }
                _changeTracker = value;
                if (_changeTracker != null)
                {
                    _changeTracker.ObjectStateChanging += HandleObjectStateChanging;
                }
            }
        }
        private ObjectChangeTracker _changeTracker;

        /// <summary>
        /// Only the move to Deleted is acted on. The subclass then drops every reference and
        /// empties every collection, and the fixups take this object out of the other ends'
        /// collections.
        /// </summary>
        private void HandleObjectStateChanging(object sender, ObjectStateChangingEventArgs e)
        {
            if (e.NewState == ObjectState.Deleted)
            {
                ClearNavigationProperties();
            }
        }

        /// <summary>
        /// Each subclass nulls its references and clears its collections through the properties,
        /// not the fields. Going through the setters and collection events is what lets the other
        /// ends and the tracker see the removals.
        /// </summary>
        protected abstract void ClearNavigationProperties();

        /// <summary>
        /// This is true between the OnDeserializing and OnDeserialized callbacks, and both fixup
        /// methods return early while it is set. The stream already carries both ends of every
        /// link. Replaying fixups as members arrive would add entries twice and record changes that
        /// never happened.
        /// </summary>
        protected bool IsDeserializing { get; private set; }

        [OnDeserializing]
        public void OnDeserializingMethod(StreamingContext context)
        {
            // The serializer runs this before any member is read, so the guard is already up when
            // the first collection or reference is filled.
            IsDeserializing = true;
        }

        [OnDeserialized]
        public void OnDeserializedMethod(StreamingContext context)
        {
            IsDeserializing = false;
            // This goes through the ChangeTracker getter, so an object whose stream held no
            // tracker still gets one. Tracking ends up on for every deserialized object, whatever
            // its flag was when sent.
            ChangeTracker.ChangeTrackingEnabled = true;
        }

        /// <summary>
        /// Every key setter goes through here. Equality uses the default comparer for the key type,
        /// so setting the same int again changes nothing and leaves the state alone.
        /// </summary>
        protected void SetKey<TKey>(ref TKey field, TKey value)
        {
            if (!EqualityComparer<TKey>.Default.Equals(field, value))
            {
                // A key may change only while tracking is off or the object is Added. For example,
                // a tracked, Unchanged City with ID 1 given ID 2 throws, while the same City
                // untracked takes ID 2. The message names 'ID' whichever key is set.
                if (ChangeTracker.ChangeTrackingEnabled && ChangeTracker.State != ObjectState.Added)
                {
                    throw new InvalidOperationException("The property 'ID' is part of the object's key and cannot be changed. Changes to key properties can only be made when the object is not being tracked or is in the Added state.");
                }
                field = value;
                // Added and Deleted are kept, and any other state becomes Modified even while
                // untracked. So the untracked, Unchanged City above moves to Modified when its ID
                // changes from 1 to 2.
                if (ChangeTracker.State != ObjectState.Added && ChangeTracker.State != ObjectState.Deleted)
                {
                    ChangeTracker.State = ObjectState.Modified;
                }
            }
        }

        /// <summary>
        /// The collection is created on first read and its fixup attached at that moment only.
        /// Later reads return the same instance, so the handler is never attached twice.
        /// </summary>
        protected TrackableCollection<T> GetCollection<T>(ref TrackableCollection<T> field, NotifyCollectionChangedEventHandler fixup)
        {
            if (field == null)
            {
                field = new TrackableCollection<T>();
                field.CollectionChanged += fixup;
            }
            return field;
        }

        /// <summary>
        /// Assigning the instance already held is a no-op, even while tracking. A different
        /// instance throws while tracking is on. Otherwise the handler moves from the old
        /// collection to the new one, so only the current collection drives fixups. After null is
        /// assigned, the next read creates an empty collection.
        /// </summary>
        protected void SetCollection<T>(ref TrackableCollection<T> field, TrackableCollection<T> value, NotifyCollectionChangedEventHandler fixup)
        {
            if (!ReferenceEquals(field, value))
            {
                if (ChangeTracker.ChangeTrackingEnabled)
                {
                    throw new InvalidOperationException("Cannot set the FixupChangeTrackingCollection when ChangeTracking is enabled");
                }
                if (field != null)
                {
                    field.CollectionChanged -= fixup;
                }
                field = value;
                if (field != null)
                {
                    field.CollectionChanged += fixup;
                }
            }
        }

        /// <summary>
        /// Runs after a reference has been set: this object leaves the old end's collection and
        /// joins the new one's, and the replaced reference is recorded, or the record dropped
        /// when the reference returns to its original.
        /// </summary>
        protected void FixupReference<T>(string propertyName, T previousValue, T value, Func<T, IList> inverse)
            where T : class, IObjectWithChangeTracker
        {
            // During deserialization the stream already holds both ends, so nothing is moved or
            // recorded.
            if (IsDeserializing)
            {
                return;
            }
            // Callers assign the field before calling in. If adding to the inverse collection
            // leads back to this setter with the same value, the setter's ReferenceEquals check
            // ends the loop. The Contains checks stop this object from being removed or added
            // twice.
            if (previousValue != null && inverse(previousValue).Contains(this))
            {
                inverse(previousValue).Remove(this);
            }
            if (value != null && !inverse(value).Contains(this))
            {
                inverse(value).Add(this);
            }
            if (ChangeTracker.ChangeTrackingEnabled)
            {
                // Example: a Department whose Customer goes from c1 to c2 records c1. If it is set
                // back to c1, the stored c1 matches the new value, so the entry goes and no change
                // remains. The match is by reference, not by key.
                if (ChangeTracker.OriginalValues.ContainsKey(propertyName)
                    && ChangeTracker.OriginalValues[propertyName] == value)
                {
                    ChangeTracker.OriginalValues.Remove(propertyName);
                }
                else
                {
                    ChangeTracker.RecordOriginalValue(propertyName, previousValue);
                }
                // Tracking spreads along the link, so an untracked object attached to a tracked
                // one starts tracking too. An untracked owner skips this whole block and neither
                // records nor spreads.
                if (value != null && !value.ChangeTracker.ChangeTrackingEnabled)
                {
                    value.StartTracking();
                }
            }
        }

        /// <summary>
        /// Added items point back to the owner; removed items lose the back reference only while
        /// it still names the owner. Both are recorded while the owner tracks.
        /// </summary>
        protected void FixupCollection<T, TOwner>(string propertyName, NotifyCollectionChangedEventArgs e, TOwner owner,
            Func<T, TOwner> getOwner, Action<T, TOwner> setOwner)
            where T : IObjectWithChangeTracker
            where TOwner : class
        {
            // Skipped during deserialization, because items already arrive pointing at their
            // owner.
            if (IsDeserializing)
            {
                return;
            }
            // A Replace event fills both NewItems and OldItems, and this order links the new item
            // before the old one is unlinked.
            if (e.NewItems != null)
            {
                foreach (T item in e.NewItems)
                {
                    // The back reference is set whether or not the owner tracks, so links stay
                    // consistent in untracked graphs as well.
                    setOwner(item, owner);
                    if (ChangeTracker.ChangeTrackingEnabled)
                    {
                        // A tracked owner starts tracking each new item before recording it, so
                        // later edits to that item are recorded too.
                        if (!item.ChangeTracker.ChangeTrackingEnabled)
                        {
                            item.StartTracking();
                        }
                        ChangeTracker.RecordAdditionToCollectionProperties(propertyName, item);
                    }
                }
            }
            if (e.OldItems != null)
            {
                foreach (T item in e.OldItems)
                {
                    // Example: a Customer moved from City A to City B may already point at B when
                    // A's collection reports the removal. Nulling it here would undo that move.
                    if (ReferenceEquals(getOwner(item), owner))
                    {
                        setOwner(item, null);
                    }
                    if (ChangeTracker.ChangeTrackingEnabled)
                    {
                        // The removal is recorded even when the back reference was left alone, so
                        // the owner's list of what left the collection stays complete.
                        ChangeTracker.RecordRemovalFromCollectionProperties(propertyName, item);
                    }
                }
            }
        }
    }

    #endregion

    #region Used by Customer.cs

    /// <summary>
    /// BizCategory holds customers in Customers, and its fixup points each added customer's
    /// BizCategory at this category.
    /// </summary>
    [KnownType(typeof(Customer))]
    [DataContract(IsReference = true)]
    public class BizCategory : TrackedEntity
    {
        /// <summary>
        /// The key goes through SetKey, so after tracking starts it can change only while the
        /// category is Added.
        /// </summary>
        [DataMember]
        public int ID
        {
            get { return _iD; }
            set { SetKey(ref _iD, value); }
        }
        private int _iD;

        [DataMember]
        public TrackableCollection<Customer> Customers
        {
            get { return GetCollection(ref _customers, FixupCustomers); }
            set { SetCollection(ref _customers, value, FixupCustomers); }
        }
        private TrackableCollection<Customer> _customers;

        /// <summary>
        /// Clearing through the property raises removal events for each customer, so their back
        /// references and the removals are handled as for a single removal.
        /// </summary>
        protected override void ClearNavigationProperties()
        {
            Customers.Clear();
        }

        private void FixupCustomers(object sender, NotifyCollectionChangedEventArgs e)
        {
            FixupCollection<Customer, BizCategory>("Customers", e, this, item => item.BizCategory, (item, owner) => item.BizCategory = owner);
        }
    }

    /// <summary>
    /// BusinessCategory follows the BizCategory pattern but writes each customer's
    /// BusinessCategory, a separate reference, so a customer can carry one of each.
    /// </summary>
    [KnownType(typeof(Customer))]
    [DataContract(IsReference = true)]
    public class BusinessCategory : TrackedEntity
    {
        [DataMember]
        public int ID
        {
            get { return _iD; }
            set { SetKey(ref _iD, value); }
        }
        private int _iD;

        [DataMember]
        public TrackableCollection<Customer> Customers
        {
            get { return GetCollection(ref _customers, FixupCustomers); }
            set { SetCollection(ref _customers, value, FixupCustomers); }
        }
        private TrackableCollection<Customer> _customers;

        protected override void ClearNavigationProperties()
        {
            Customers.Clear();
        }

        private void FixupCustomers(object sender, NotifyCollectionChangedEventArgs e)
        {
            FixupCollection<Customer, BusinessCategory>("Customers", e, this, item => item.BusinessCategory, (item, owner) => item.BusinessCategory = owner);
        }
    }

    /// <summary>
    /// City has two separate links to Customer: Customers pairs with each customer's City and
    /// Customers1 with its MailCity. Each is recorded under its own property name, so one customer
    /// can sit in both collections of a city without the links interfering.
    /// </summary>
    [KnownType(typeof(Customer))]
    [DataContract(IsReference = true)]
    public class City : TrackedEntity
    {
        [DataMember]
        public int ID
        {
            get { return _iD; }
            set { SetKey(ref _iD, value); }
        }
        private int _iD;

        [DataMember]
        public TrackableCollection<Customer> Customers
        {
            get { return GetCollection(ref _customers, FixupCustomers); }
            set { SetCollection(ref _customers, value, FixupCustomers); }
        }
        private TrackableCollection<Customer> _customers;

        [DataMember]
        public TrackableCollection<Customer> Customers1
        {
            get { return GetCollection(ref _customers1, FixupCustomers1); }
            set { SetCollection(ref _customers1, value, FixupCustomers1); }
        }
        private TrackableCollection<Customer> _customers1;

        /// <summary>
        /// A deleted city empties both collections, so its customers lose their City and their
        /// MailCity wherever those still name this city.
        /// </summary>
        protected override void ClearNavigationProperties()
        {
            Customers.Clear();
            Customers1.Clear();
        }

        private void FixupCustomers(object sender, NotifyCollectionChangedEventArgs e)
        {
            FixupCollection<Customer, City>("Customers", e, this, item => item.City, (item, owner) => item.City = owner);
        }

        private void FixupCustomers1(object sender, NotifyCollectionChangedEventArgs e)
        {
            FixupCollection<Customer, City>("Customers1", e, this, item => item.MailCity, (item, owner) => item.MailCity = owner);
        }
    }

    /// <summary>
    /// Department is both a child and a parent. Its Customer reference keeps it in that customer's
    /// Departments, while Contacts and Calls point their items' Department back at it.
    /// </summary>
    [KnownType(typeof(Customer))]
    [KnownType(typeof(Contact))]
    [KnownType(typeof(Call))]
    [DataContract(IsReference = true)]
    public class Department : TrackedEntity
    {
        [DataMember]
        public int ID
        {
            get { return _iD; }
            set { SetKey(ref _iD, value); }
        }
        private int _iD;

        [DataMember]
        public Customer Customer
        {
            get { return _customer; }
            set
            {
                // Assigning the customer already held is a no-op, which also ends any round trip
                // back through the customer's Departments.
                if (!ReferenceEquals(_customer, value))
                {
                    var previousValue = _customer;
                    _customer = value;
                    // FixupReference uses this lambda on both the old and the new customer to move
                    // this department between their Departments lists.
                    FixupReference("Customer", previousValue, value, customer => customer.Departments);
                }
            }
        }
        private Customer _customer;

        [DataMember]
        public TrackableCollection<Contact> Contacts
        {
            get { return GetCollection(ref _contacts, FixupContacts); }
            set { SetCollection(ref _contacts, value, FixupContacts); }
        }
        private TrackableCollection<Contact> _contacts;

        [DataMember]
        public TrackableCollection<Call> Calls
        {
            get { return GetCollection(ref _calls, FixupCalls); }
            set { SetCollection(ref _calls, value, FixupCalls); }
        }
        private TrackableCollection<Call> _calls;

        /// <summary>
        /// The reference is nulled first, which takes the department out of its customer's
        /// Departments and, while tracked, records the old customer as the original. Both child
        /// collections are emptied after that.
        /// </summary>
        protected override void ClearNavigationProperties()
        {
            Customer = null;
            Contacts.Clear();
            Calls.Clear();
        }

        /// <summary>
        /// Contacts and Calls hold different item types, but both fixups write the item's
        /// Department property.
        /// </summary>
        private void FixupContacts(object sender, NotifyCollectionChangedEventArgs e)
        {
            FixupCollection<Contact, Department>("Contacts", e, this, item => item.Department, (item, owner) => item.Department = owner);
        }

        private void FixupCalls(object sender, NotifyCollectionChangedEventArgs e)
        {
            FixupCollection<Call, Department>("Calls", e, this, item => item.Department, (item, owner) => item.Department = owner);
        }
    }

    /// <summary>
    /// Warning is a leaf with a single Customer reference listed in that customer's Warnings, so
    /// deleting it only drops that one link.
    /// </summary>
    [KnownType(typeof(Customer))]
    [DataContract(IsReference = true)]
    public class Warning : TrackedEntity
    {
        [DataMember]
        public Customer Customer
        {
            get { return _customer; }
            set
            {
                if (!ReferenceEquals(_customer, value))
                {
                    var previousValue = _customer;
                    _customer = value;
                    // The "Customer" key keeps this link's original value apart from any other
                    // reference the warning might record.
                    FixupReference("Customer", previousValue, value, customer => customer.Warnings);
                }
            }
        }
        private Customer _customer;

        protected override void ClearNavigationProperties()
        {
            Customer = null;
        }
    }

    /// <summary>
    /// VipContact follows the same leaf pattern and is kept in its customer's VipContacts.
    /// </summary>
    [KnownType(typeof(Customer))]
    [DataContract(IsReference = true)]
    public class VipContact : TrackedEntity
    {
        [DataMember]
        public Customer Customer
        {
            get { return _customer; }
            set
            {
                if (!ReferenceEquals(_customer, value))
                {
                    var previousValue = _customer;
                    _customer = value;
                    FixupReference("Customer", previousValue, value, customer => customer.VipContacts);
                }
            }
        }
        private Customer _customer;

        protected override void ClearNavigationProperties()
        {
            Customer = null;
        }
    }

    /// <summary>
    /// CustomerProduct follows the same leaf pattern and is kept in its customer's
    /// CustomerProducts.
    /// </summary>
    [KnownType(typeof(Customer))]
    [DataContract(IsReference = true)]
    public class CustomerProduct : TrackedEntity
    {
        [DataMember]
        public Customer Customer
        {
            get { return _customer; }
            set
            {
                if (!ReferenceEquals(_customer, value))
                {
                    var previousValue = _customer;
                    _customer = value;
                    FixupReference("Customer", previousValue, value, customer => customer.CustomerProducts);
                }
            }
        }
        private Customer _customer;

        protected override void ClearNavigationProperties()
        {
            Customer = null;
        }
    }

    /// <summary>
    /// CustomerDistribution follows the same leaf pattern and is kept in its customer's
    /// CustomerDistributions.
    /// </summary>
    [KnownType(typeof(Customer))]
    [DataContract(IsReference = true)]
    public class CustomerDistribution : TrackedEntity
    {
        [DataMember]
        public Customer Customer
        {
            get { return _customer; }
            set
            {
                if (!ReferenceEquals(_customer, value))
                {
                    var previousValue = _customer;
                    _customer = value;
                    FixupReference("Customer", previousValue, value, customer => customer.CustomerDistributions);
                }
            }
        }
        private Customer _customer;

        protected override void ClearNavigationProperties()
        {
            Customer = null;
        }
    }

    /// <summary>
    /// WarningsByCustomer is kept in the customer's WarningsByCustomers, a collection separate from
    /// the one Warning uses.
    /// </summary>
    [KnownType(typeof(Customer))]
    [DataContract(IsReference = true)]
    public class WarningsByCustomer : TrackedEntity
    {
        [DataMember]
        public Customer Customer
        {
            get { return _customer; }
            set
            {
                if (!ReferenceEquals(_customer, value))
                {
                    var previousValue = _customer;
                    _customer = value;
                    FixupReference("Customer", previousValue, value, customer => customer.WarningsByCustomers);
                }
            }
        }
        private Customer _customer;

        protected override void ClearNavigationProperties()
        {
            Customer = null;
        }
    }

    /// <summary>
    /// CustomerPayWay follows the same leaf pattern and is kept in its customer's CustomerPayWays.
    /// </summary>
    [KnownType(typeof(Customer))]
    [DataContract(IsReference = true)]
    public class CustomerPayWay : TrackedEntity
    {
        [DataMember]
        public Customer Customer
        {
            get { return _customer; }
            set
            {
                if (!ReferenceEquals(_customer, value))
                {
                    var previousValue = _customer;
                    _customer = value;
                    FixupReference("Customer", previousValue, value, customer => customer.CustomerPayWays);
                }
            }
        }
        private Customer _customer;

        protected override void ClearNavigationProperties()
        {
            Customer = null;
        }
    }

    /// <summary>
    /// MessagesQueue hangs off three owners at once: a Customer, a Call and a CallStep. Each owner
    /// has its own MessagesQueues collection, and each link has its own original-value key, so
    /// changing one link leaves the record of the others alone.
    /// </summary>
    [KnownType(typeof(Customer))]
    [KnownType(typeof(Call))]
    [KnownType(typeof(CallStep))]
    [DataContract(IsReference = true)]
    public class MessagesQueue : TrackedEntity
    {
        [DataMember]
        public Customer Customer
        {
            get { return _customer; }
            set
            {
                if (!ReferenceEquals(_customer, value))
                {
                    var previousValue = _customer;
                    _customer = value;
                    FixupReference("Customer", previousValue, value, customer => customer.MessagesQueues);
                }
            }
        }
        private Customer _customer;

        [DataMember]
        public Call Call
        {
            get { return _call; }
            set
            {
                if (!ReferenceEquals(_call, value))
                {
                    var previousValue = _call;
                    _call = value;
                    FixupReference("Call", previousValue, value, call => call.MessagesQueues);
                }
            }
        }
        private Call _call;

        [DataMember]
        public CallStep CallStep
        {
            get { return _callStep; }
            set
            {
                if (!ReferenceEquals(_callStep, value))
                {
                    var previousValue = _callStep;
                    _callStep = value;
                    FixupReference("CallStep", previousValue, value, callStep => callStep.MessagesQueues);
                }
            }
        }
        private CallStep _callStep;

        /// <summary>
        /// All three references are released on delete, which removes the entry from each owner's
        /// MessagesQueues.
        /// </summary>
        protected override void ClearNavigationProperties()
        {
            Customer = null;
            Call = null;
            CallStep = null;
        }
    }

    #endregion

    #region Used by AldaTix.cs (Contact)

    /// <summary>
    /// ContactAvailability is a leaf under Contact, kept in the contact's ContactAvailabilities.
    /// </summary>
    [KnownType(typeof(Contact))]
    [DataContract(IsReference = true)]
    public class ContactAvailability : TrackedEntity
    {
        [DataMember]
        public Contact Contact
        {
            get { return _contact; }
            set
            {
                if (!ReferenceEquals(_contact, value))
                {
                    var previousValue = _contact;
                    _contact = value;
                    FixupReference("Contact", previousValue, value, contact => contact.ContactAvailabilities);
                }
            }
        }
        private Contact _contact;

        protected override void ClearNavigationProperties()
        {
            Contact = null;
        }
    }

    /// <summary>
    /// ContactMessagesQueue is a leaf under Contact, kept in the contact's ContactMessagesQueues.
    /// </summary>
    [KnownType(typeof(Contact))]
    [DataContract(IsReference = true)]
    public class ContactMessagesQueue : TrackedEntity
    {
        [DataMember]
        public Contact Contact
        {
            get { return _contact; }
            set
            {
                if (!ReferenceEquals(_contact, value))
                {
                    var previousValue = _contact;
                    _contact = value;
                    FixupReference("Contact", previousValue, value, contact => contact.ContactMessagesQueues);
                }
            }
        }
        private Contact _contact;

        protected override void ClearNavigationProperties()
        {
            Contact = null;
        }
    }

    #endregion

    #region Used by Call.cs

    /// <summary>
    /// User owns calls through Calls. Each added call gets its User set to this user, and a removed
    /// call loses it only while it still names this user.
    /// </summary>
    [KnownType(typeof(Call))]
    [DataContract(IsReference = true)]
    public class User : TrackedEntity
    {
        [DataMember]
        public int ID
        {
            get { return _iD; }
            set { SetKey(ref _iD, value); }
        }
        private int _iD;

        [DataMember]
        public TrackableCollection<Call> Calls
        {
            get { return GetCollection(ref _calls, FixupCalls); }
            set { SetCollection(ref _calls, value, FixupCalls); }
        }
        private TrackableCollection<Call> _calls;

        protected override void ClearNavigationProperties()
        {
            Calls.Clear();
        }

        private void FixupCalls(object sender, NotifyCollectionChangedEventArgs e)
        {
            FixupCollection<Call, User>("Calls", e, this, item => item.User, (item, owner) => item.User = owner);
        }
    }

    /// <summary>
    /// ReasonsNoBilling is a keyed row whose Calls collection drives each call's ReasonsNoBilling
    /// reference.
    /// </summary>
    [KnownType(typeof(Call))]
    [DataContract(IsReference = true)]
    public class ReasonsNoBilling : TrackedEntity
    {
        [DataMember]
        public int ID
        {
            get { return _iD; }
            set { SetKey(ref _iD, value); }
        }
        private int _iD;

        [DataMember]
        public TrackableCollection<Call> Calls
        {
            get { return GetCollection(ref _calls, FixupCalls); }
            set { SetCollection(ref _calls, value, FixupCalls); }
        }
        private TrackableCollection<Call> _calls;

        protected override void ClearNavigationProperties()
        {
            Calls.Clear();
        }

        private void FixupCalls(object sender, NotifyCollectionChangedEventArgs e)
        {
            FixupCollection<Call, ReasonsNoBilling>("Calls", e, this, item => item.ReasonsNoBilling, (item, owner) => item.ReasonsNoBilling = owner);
        }
    }

    /// <summary>
    /// ReasonsNoDistribution is a keyed row whose Calls collection drives each call's
    /// ReasonsNoDistribution reference.
    /// </summary>
    [KnownType(typeof(Call))]
    [DataContract(IsReference = true)]
    public class ReasonsNoDistribution : TrackedEntity
    {
        [DataMember]
        public int ID
        {
            get { return _iD; }
            set { SetKey(ref _iD, value); }
        }
        private int _iD;

        [DataMember]
        public TrackableCollection<Call> Calls
        {
            get { return GetCollection(ref _calls, FixupCalls); }
            set { SetCollection(ref _calls, value, FixupCalls); }
        }
        private TrackableCollection<Call> _calls;

        protected override void ClearNavigationProperties()
        {
            Calls.Clear();
        }

        private void FixupCalls(object sender, NotifyCollectionChangedEventArgs e)
        {
            FixupCollection<Call, ReasonsNoDistribution>("Calls", e, this, item => item.ReasonsNoDistribution, (item, owner) => item.ReasonsNoDistribution = owner);
        }
    }

    /// <summary>
    /// DistributionsList is a leaf under Call, kept in the call's DistributionsLists, and it drops
    /// that link when deleted.
    /// </summary>
    [KnownType(typeof(Call))]
    [DataContract(IsReference = true)]
    public class DistributionsList : TrackedEntity
    {
        [DataMember]
        public Call Call
        {
            get { return _call; }
            set
            {
                if (!ReferenceEquals(_call, value))
                {
                    var previousValue = _call;
                    _call = value;
                    FixupReference("Call", previousValue, value, call => call.DistributionsLists);
                }
            }
        }
        private Call _call;

        protected override void ClearNavigationProperties()
        {
            Call = null;
        }
    }

    #endregion

    #region Used by CallStep.cs and CallScript.cs

    /// <summary>
    /// CallActionStatus is a keyed row whose CallSteps collection sets each step's
    /// CallActionStatus.
    /// </summary>
    [KnownType(typeof(CallStep))]
    [DataContract(IsReference = true)]
    public class CallActionStatus : TrackedEntity
    {
        [DataMember]
        public int ID
        {
            get { return _iD; }
            set { SetKey(ref _iD, value); }
        }
        private int _iD;

        [DataMember]
        public TrackableCollection<CallStep> CallSteps
        {
            get { return GetCollection(ref _callSteps, FixupCallSteps); }
            set { SetCollection(ref _callSteps, value, FixupCallSteps); }
        }
        private TrackableCollection<CallStep> _callSteps;

        protected override void ClearNavigationProperties()
        {
            CallSteps.Clear();
        }

        private void FixupCallSteps(object sender, NotifyCollectionChangedEventArgs e)
        {
            FixupCollection<CallStep, CallActionStatus>("CallSteps", e, this, item => item.CallActionStatus, (item, owner) => item.CallActionStatus = owner);
        }
    }

    /// <summary>
    /// EmergencyMessage is a keyed row whose CallSteps collection sets each step's
    /// EmergencyMessage.
    /// </summary>
    [KnownType(typeof(CallStep))]
    [DataContract(IsReference = true)]
    public class EmergencyMessage : TrackedEntity
    {
        [DataMember]
        public int ID
        {
            get { return _iD; }
            set { SetKey(ref _iD, value); }
        }
        private int _iD;

        [DataMember]
        public TrackableCollection<CallStep> CallSteps
        {
            get { return GetCollection(ref _callSteps, FixupCallSteps); }
            set { SetCollection(ref _callSteps, value, FixupCallSteps); }
        }
        private TrackableCollection<CallStep> _callSteps;

        protected override void ClearNavigationProperties()
        {
            CallSteps.Clear();
        }

        private void FixupCallSteps(object sender, NotifyCollectionChangedEventArgs e)
        {
            FixupCollection<CallStep, EmergencyMessage>("CallSteps", e, this, item => item.EmergencyMessage, (item, owner) => item.EmergencyMessage = owner);
        }
    }

    /// <summary>
    /// UsersAction is a keyed row whose CallSteps collection sets each step's UsersAction.
    /// </summary>
    [KnownType(typeof(CallStep))]
    [DataContract(IsReference = true)]
    public class UsersAction : TrackedEntity
    {
        [DataMember]
        public int ID
        {
            get { return _iD; }
            set { SetKey(ref _iD, value); }
        }
        private int _iD;

        [DataMember]
        public TrackableCollection<CallStep> CallSteps
        {
            get { return GetCollection(ref _callSteps, FixupCallSteps); }
            set { SetCollection(ref _callSteps, value, FixupCallSteps); }
        }
        private TrackableCollection<CallStep> _callSteps;

        protected override void ClearNavigationProperties()
        {
            CallSteps.Clear();
        }

        private void FixupCallSteps(object sender, NotifyCollectionChangedEventArgs e)
        {
            FixupCollection<CallStep, UsersAction>("CallSteps", e, this, item => item.UsersAction, (item, owner) => item.UsersAction = owner);
        }
    }

    /// <summary>
    /// Both of Sheet's collections write an item property named Form, not Sheet. Changes are
    /// recorded under "CallSteps" and "CallScripts" respectively.
    /// </summary>
    [KnownType(typeof(CallStep))]
    [KnownType(typeof(CallScript))]
    [DataContract(IsReference = true)]
    public class Sheet : TrackedEntity
    {
        [DataMember]
        public int ID
        {
            get { return _iD; }
            set { SetKey(ref _iD, value); }
        }
        private int _iD;

        [DataMember]
        public TrackableCollection<CallStep> CallSteps
        {
            get { return GetCollection(ref _callSteps, FixupCallSteps); }
            set { SetCollection(ref _callSteps, value, FixupCallSteps); }
        }
        private TrackableCollection<CallStep> _callSteps;

        [DataMember]
        public TrackableCollection<CallScript> CallScripts
        {
            get { return GetCollection(ref _callScripts, FixupCallScripts); }
            set { SetCollection(ref _callScripts, value, FixupCallScripts); }
        }
        private TrackableCollection<CallScript> _callScripts;

        protected override void ClearNavigationProperties()
        {
            // Both collections are emptied on delete, so steps and scripts still pointing at this
            // sheet have their Form cleared.
            CallSteps.Clear();
            CallScripts.Clear();
        }

        private void FixupCallSteps(object sender, NotifyCollectionChangedEventArgs e)
        {
            FixupCollection<CallStep, Sheet>("CallSteps", e, this, item => item.Form, (item, owner) => item.Form = owner);
        }

        private void FixupCallScripts(object sender, NotifyCollectionChangedEventArgs e)
        {
            FixupCollection<CallScript, Sheet>("CallScripts", e, this, item => item.Form, (item, owner) => item.Form = owner);
        }
    }

    #endregion

    #region Used by Question.cs

    /// <summary>
    /// QuestionAnswer links to two questions through separate references. Question lists it in that
    /// question's QuestionAnswers, and NextQuestion lists it in the other question's
    /// NextQuestionAnswers. It also parents call steps through their QuestionAnswer property.
    /// </summary>
    [KnownType(typeof(Question))]
    [KnownType(typeof(CallStep))]
    [DataContract(IsReference = true)]
    public class QuestionAnswer : TrackedEntity
    {
        [DataMember]
        public int ID
        {
            get { return _iD; }
            set { SetKey(ref _iD, value); }
        }
        private int _iD;

        [DataMember]
        public Question Question
        {
            get { return _question; }
            set
            {
                if (!ReferenceEquals(_question, value))
                {
                    var previousValue = _question;
                    _question = value;
                    FixupReference("Question", previousValue, value, question => question.QuestionAnswers);
                }
            }
        }
        private Question _question;

        [DataMember]
        public Question NextQuestion
        {
            get { return _nextQuestion; }
            set
            {
                if (!ReferenceEquals(_nextQuestion, value))
                {
                    var previousValue = _nextQuestion;
                    _nextQuestion = value;
                    // A distinct key and inverse collection let Question and NextQuestion name the
                    // same question without one link's record overwriting the other's.
                    FixupReference("NextQuestion", previousValue, value, question => question.NextQuestionAnswers);
                }
            }
        }
        private Question _nextQuestion;

        [DataMember]
        public TrackableCollection<CallStep> CallSteps
        {
            get { return GetCollection(ref _callSteps, FixupCallSteps); }
            set { SetCollection(ref _callSteps, value, FixupCallSteps); }
        }
        private TrackableCollection<CallStep> _callSteps;

        /// <summary>
        /// Both question references are released before the call steps are emptied, and each goes
        /// through its setter so the question's collections drop this answer.
        /// </summary>
        protected override void ClearNavigationProperties()
        {
            Question = null;
            NextQuestion = null;
            CallSteps.Clear();
        }

        private void FixupCallSteps(object sender, NotifyCollectionChangedEventArgs e)
        {
            FixupCollection<CallStep, QuestionAnswer>("CallSteps", e, this, item => item.QuestionAnswer, (item, owner) => item.QuestionAnswer = owner);
        }
    }

    /// <summary>
    /// QuestionType is a keyed row whose Questions collection sets each question's QuestionType.
    /// </summary>
    [KnownType(typeof(Question))]
    [DataContract(IsReference = true)]
    public class QuestionType : TrackedEntity
    {
        [DataMember]
        public int ID
        {
            get { return _iD; }
            set { SetKey(ref _iD, value); }
        }
        private int _iD;

        [DataMember]
        public TrackableCollection<Question> Questions
        {
            get { return GetCollection(ref _questions, FixupQuestions); }
            set { SetCollection(ref _questions, value, FixupQuestions); }
        }
        private TrackableCollection<Question> _questions;

        protected override void ClearNavigationProperties()
        {
            Questions.Clear();
        }

        private void FixupQuestions(object sender, NotifyCollectionChangedEventArgs e)
        {
            FixupCollection<Question, QuestionType>("Questions", e, this, item => item.QuestionType, (item, owner) => item.QuestionType = owner);
        }
    }

    /// <summary>
    /// WarningsByQuestion is a leaf under Question, kept in the question's WarningsByQuestions.
    /// </summary>
    [KnownType(typeof(Question))]
    [DataContract(IsReference = true)]
    public class WarningsByQuestion : TrackedEntity
    {
        [DataMember]
        public Question Question
        {
            get { return _question; }
            set
            {
                if (!ReferenceEquals(_question, value))
                {
                    var previousValue = _question;
                    _question = value;
                    FixupReference("Question", previousValue, value, question => question.WarningsByQuestions);
                }
            }
        }
        private Question _question;

        protected override void ClearNavigationProperties()
        {
            Question = null;
        }
    }

    /// <summary>
    /// idxQuestion holds two collections of different item types, and both fixups write the item's
    /// idxQuestion property. Changes are recorded under separate names.
    /// </summary>
    [KnownType(typeof(Question))]
    [KnownType(typeof(CallScriptTemplateQuestion))]
    [DataContract(IsReference = true)]
    public class idxQuestion : TrackedEntity
    {
        [DataMember]
        public int ID
        {
            get { return _iD; }
            set { SetKey(ref _iD, value); }
        }
        private int _iD;

        [DataMember]
        public TrackableCollection<Question> Questions
        {
            get { return GetCollection(ref _questions, FixupQuestions); }
            set { SetCollection(ref _questions, value, FixupQuestions); }
        }
        private TrackableCollection<Question> _questions;

        [DataMember]
        public TrackableCollection<CallScriptTemplateQuestion> CallScriptTemplateQuestions
        {
            get { return GetCollection(ref _callScriptTemplateQuestions, FixupCallScriptTemplateQuestions); }
            set { SetCollection(ref _callScriptTemplateQuestions, value, FixupCallScriptTemplateQuestions); }
        }
        private TrackableCollection<CallScriptTemplateQuestion> _callScriptTemplateQuestions;

        protected override void ClearNavigationProperties()
        {
            Questions.Clear();
            CallScriptTemplateQuestions.Clear();
        }

        private void FixupQuestions(object sender, NotifyCollectionChangedEventArgs e)
        {
            FixupCollection<Question, idxQuestion>("Questions", e, this, item => item.idxQuestion, (item, owner) => item.idxQuestion = owner);
        }

        private void FixupCallScriptTemplateQuestions(object sender, NotifyCollectionChangedEventArgs e)
        {
            FixupCollection<CallScriptTemplateQuestion, idxQuestion>("CallScriptTemplateQuestions", e, this, item => item.idxQuestion, (item, owner) => item.idxQuestion = owner);
        }
    }

    #endregion

    #region Used by CallScriptTemplateAnswer.cs

    /// <summary>
    /// idxAnswer is a keyed row whose CallScriptTemplateAnswers collection sets each answer's
    /// idxAnswer.
    /// </summary>
    [KnownType(typeof(CallScriptTemplateAnswer))]
    [DataContract(IsReference = true)]
    public class idxAnswer : TrackedEntity
    {
        [DataMember]
        public int ID
        {
            get { return _iD; }
            set { SetKey(ref _iD, value); }
        }
        private int _iD;

        [DataMember]
        public TrackableCollection<CallScriptTemplateAnswer> CallScriptTemplateAnswers
        {
            get { return GetCollection(ref _callScriptTemplateAnswers, FixupCallScriptTemplateAnswers); }
            set { SetCollection(ref _callScriptTemplateAnswers, value, FixupCallScriptTemplateAnswers); }
        }
        private TrackableCollection<CallScriptTemplateAnswer> _callScriptTemplateAnswers;

        protected override void ClearNavigationProperties()
        {
            CallScriptTemplateAnswers.Clear();
        }

        private void FixupCallScriptTemplateAnswers(object sender, NotifyCollectionChangedEventArgs e)
        {
            FixupCollection<CallScriptTemplateAnswer, idxAnswer>("CallScriptTemplateAnswers", e, this, item => item.idxAnswer, (item, owner) => item.idxAnswer = owner);
        }
    }

    #endregion

    #region Used by Debit.cs

    [KnownType(typeof(Debit))]
    [DataContract(IsReference = true)]
    public class idxBank : TrackedEntity
    {
        /// <summary>
        /// This is the only string key here. The default string comparer is ordinal and
        /// case-sensitive, so changing "ab" to "AB" counts as a key change. Null is a valid key,
        /// and setting null over null is a no-op.
        /// </summary>
        [DataMember]
        public string ID
        {
            get { return _iD; }
            set { SetKey(ref _iD, value); }
        }
        private string _iD;

        [DataMember]
        public TrackableCollection<Debit> Debits
        {
            get { return GetCollection(ref _debits, FixupDebits); }
            set { SetCollection(ref _debits, value, FixupDebits); }
        }
        private TrackableCollection<Debit> _debits;

        protected override void ClearNavigationProperties()
        {
            Debits.Clear();
        }

        /// <summary>
        /// Each added debit points its idxBank at this bank, and a removed debit loses that
        /// reference only while it still names this bank.
        /// </summary>
        private void FixupDebits(object sender, NotifyCollectionChangedEventArgs e)
        {
            FixupCollection<Debit, idxBank>("Debits", e, this, item => item.idxBank, (item, owner) => item.idxBank = owner);
        }
    }

    #endregion

}
