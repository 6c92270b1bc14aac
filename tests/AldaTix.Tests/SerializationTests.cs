/*
 * Sends entity graphs through DataContractSerializer and back to check that the copy keeps its
 * tracking: state, original values, records of collection adds and removes, and shared object
 * identity. RoundTrip writes to a memory stream, rewinds it and reads the same type back. Both
 * tests then assert on the copy only.
 */
using System.IO;
using System.Runtime.Serialization;
using AldaTix;
using Xunit;

namespace AldaTix.Tests
{
    public class SerializationTests
    {
        private static T RoundTrip<T>(T graph)
        {
            var serializer = new DataContractSerializer(typeof(T));
            using (var stream = new MemoryStream())
            {
                serializer.WriteObject(stream, graph);
                // Without rewinding, the read would start at the end of the written data.
                stream.Position = 0;
                return (T)serializer.ReadObject(stream);
            }
        }

        [Fact]
        public void GraphCrossesTheBoundaryWithItsChanges()
        {
            var city = new City { ID = 10 };
            var customer = new Customer { ID = 1, Title = "Mr", City = city, MailCity = city };
            var kept = new Department { ID = 2 };
            var dropped = new Department { ID = 3 };
            customer.Departments.Add(kept);
            customer.Departments.Add(dropped);
            // Links are built first, then the customer is set Unchanged and tracked, so only the
            // later edits are recorded.
            customer.ChangeTracker.State = ObjectState.Unchanged;
            customer.StartTracking();
            customer.Title = "Dr";
            customer.City = new City { ID = 12 };
            customer.Departments.Remove(dropped);
            var added = new Department { ID = 4 };
            customer.Departments.Add(added);

            var received = RoundTrip(customer);

            Assert.Equal(ObjectState.Modified, received.ChangeTracker.State);
            Assert.True(received.ChangeTracker.ChangeTrackingEnabled);
            Assert.Equal("Dr", received.Title);
            Assert.Equal(12, received.CityID);
            Assert.Same(received, received.City.Customers[0]);
            // The original City must come back as the same instance as MailCity, because both
            // referred to one city before the trip. That instance must still list the customer in
            // Customers1.
            var originalCity = (City)received.ChangeTracker.OriginalValues["City"];
            Assert.Same(received.MailCity, originalCity);
            Assert.Same(received, originalCity.Customers1[0]);
            Assert.Equal(10, received.ChangeTracker.OriginalValues["CityID"]);
            // Departments hold kept and added. Dropped survives only as the removed record, found
            // by its ID 3.
            Assert.Equal(2, received.Departments.Count);
            Assert.Same(received, received.Departments[0].Customer);
            Assert.Same(received.Departments[1], received.ChangeTracker.ObjectsAddedToCollectionProperties["Departments"][0]);
            Assert.Equal(3, ((Department)received.ChangeTracker.ObjectsRemovedFromCollectionProperties["Departments"][0]).ID);
            Assert.True(received.Departments[1].ChangeTracker.ChangeTrackingEnabled);
            // The key guard and the deletion clean-up must still work on the received copy.
            Assert.Throws<System.InvalidOperationException>(() => received.ID = 5);

            received.ChangeTracker.State = ObjectState.Deleted;
            Assert.Null(received.City);
            Assert.Empty(received.Departments);
        }

        [Fact]
        public void CallGraphKeepsOneInstancePerObject()
        {
            // One question is shared by two steps, and the first step is shared with a queued
            // message, so each must come back as one instance.
            var call = new Call { ID = 1 };
            var question = new Question { ID = 2 };
            var first = new CallStep { ID = 3, Question = question };
            var second = new CallStep { ID = 4, Question = question };
            call.CallSteps.Add(first);
            call.CallSteps.Add(second);
            call.MessagesQueues.Add(new MessagesQueue { CallStep = first });
            call.Department = new Department { ID = 5 };
            // Only the call, its department and the question are set Unchanged. The steps keep
            // their starting state, which the copy shows as Added.
            call.ChangeTracker.State = ObjectState.Unchanged;
            call.Department.ChangeTracker.State = ObjectState.Unchanged;
            question.ChangeTracker.State = ObjectState.Unchanged;

            var received = RoundTrip(call);

            Assert.Same(received.CallSteps[0].Question, received.CallSteps[1].Question);
            Assert.Equal(2, received.CallSteps[0].Question.CallSteps.Count);
            Assert.Same(received.CallSteps[0], received.MessagesQueues[0].CallStep);
            Assert.Equal(ObjectState.Unchanged, received.ChangeTracker.State);
            Assert.Equal(ObjectState.Unchanged, received.Department.ChangeTracker.State);
            Assert.Equal(ObjectState.Unchanged, received.CallSteps[0].Question.ChangeTracker.State);
            Assert.Equal(ObjectState.Added, received.CallSteps[0].ChangeTracker.State);
            // Tracking is expected to be on for the received message, though StartTracking was
            // never called on this graph.
            Assert.True(received.MessagesQueues[0].ChangeTracker.ChangeTrackingEnabled);
        }
    }
}
