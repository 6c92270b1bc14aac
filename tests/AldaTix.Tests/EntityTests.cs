/*
 * Checks the entity classes in memory: which edits move an entity between Added, Unchanged,
 * Modified and Deleted, that a tracked entity's key can no longer change, and how a reference, its
 * foreign-key value and the inverse collection are kept in step. Most tests build links first,
 * then call Tracked so the graph looks freshly loaded, then edit and assert what ChangeTracker
 * recorded. Marking an entity Deleted is expected to undo the links the test set up.
 */
using System;
using System.Linq;
using AldaTix;
using Xunit;

namespace AldaTix.Tests
{
    public class EntityTests
    {
        /// <summary>
        /// Makes an entity look loaded from the store. The state is set to Unchanged before
        /// tracking starts, so later edits move it to Modified and key changes are rejected. The
        /// second test shows that a company which only calls StartTracking stays Added.
        /// </summary>
        private static T Tracked<T>(T entity) where T : IObjectWithChangeTracker
        {
            entity.ChangeTracker.State = ObjectState.Unchanged;
            entity.StartTracking();
            return entity;
        }

        [Fact]
        public void CompanyEditsMarkModifiedAndKeyIsFixed()
        {
            // Edits after Tracked must turn Unchanged into Modified. The key check comes last, so
            // it also shows that the rejected assignment left ID at 1.
            var company = Tracked(new Company { ID = 1, Name = "Alda" });

            company.Name = "Alda Ltd";
            company.SMTPPort = 25;

            Assert.Equal(ObjectState.Modified, company.ChangeTracker.State);
            Assert.Throws<InvalidOperationException>(() => company.ID = 2);
            Assert.Equal(1, company.ID);
        }

        [Fact]
        public void StatesAndKeysFollowTheTrackingRules()
        {
            // Tracking started without Tracked leaves the company Added. An Added entity may still
            // take a new key, and it stays Added after edits.
            var added = new Company();
            added.StartTracking();
            added.ID = 7;
            added.Name = "New";
            Assert.Equal(ObjectState.Added, added.ChangeTracker.State);
            Assert.Equal(7, added.ID);

            // The state is Unchanged but StartTracking was never called, so the key change is
            // expected to go through.
            var untracked = new Company { ID = 1 };
            untracked.ChangeTracker.State = ObjectState.Unchanged;
            untracked.ID = 2;
            Assert.Equal(2, untracked.ID);

            var deleted = Tracked(new Company { ID = 3 });
            deleted.ChangeTracker.State = ObjectState.Deleted;
            deleted.Name = "Gone";
            Assert.Equal(ObjectState.Deleted, deleted.ChangeTracker.State);

            // Assigning the value a property already holds must not count as an edit.
            var unchanged = Tracked(new Company { Name = "Same" });
            unchanged.Name = "Same";
            Assert.Equal(ObjectState.Unchanged, unchanged.ChangeTracker.State);

            // The key guard is also checked on an int key (Department) and on a string key
            // (idxBank).
            var department = Tracked(new Department { ID = 4 });
            Assert.Throws<InvalidOperationException>(() => department.ID = 5);
            var bank = Tracked(new idxBank { ID = "10" });
            Assert.Throws<InvalidOperationException>(() => bank.ID = "11");
        }

        [Fact]
        public void ContactLinksStayInStepAndDeleteDetachesThem()
        {
            // Nothing here is tracked yet, so the first half checks fix-up only. Setting the
            // reference must add the contact to department.Contacts and copy 3 into DepartmentID,
            // and adding to a collection must set the item's reference.
            var department = new Department { ID = 3 };
            var contact = new Contact { ID = 1, FirsName = "Dana" };
            var availability = new ContactAvailability();
            var queue = new ContactMessagesQueue();

            contact.Department = department;
            contact.ContactAvailabilities.Add(availability);
            queue.Contact = contact;

            Assert.Contains(contact, department.Contacts);
            Assert.Equal(3, contact.DepartmentID);
            Assert.Same(contact, availability.Contact);
            Assert.Contains(queue, contact.ContactMessagesQueues);

            var other = new Contact { ID = 2 };
            department.Contacts.Add(other);
            Assert.Same(department, other.Department);
            Assert.Equal(3, other.DepartmentID);

            // The key 5 differs from the department's ID 3, so the reference must be dropped and
            // the contact must leave department.Contacts.
            other.DepartmentID = 5;
            Assert.Null(other.Department);
            Assert.DoesNotContain(other, department.Contacts);

            // Tracking starts only after the links exist, so Deleted must undo them. The contact
            // leaves department.Contacts, its availability and queued message lose their
            // back-reference, and its own collections are emptied.
            Tracked(contact).ChangeTracker.State = ObjectState.Deleted;

            Assert.Null(contact.Department);
            Assert.Empty(department.Contacts);
            Assert.Null(availability.Contact);
            Assert.Null(queue.Contact);
            Assert.Empty(contact.ContactAvailabilities);
            Assert.Empty(contact.ContactMessagesQueues);
        }

        [Fact]
        public void CustomerReferencesAndListsStayInStep()
        {
            var city = new City { ID = 10 };
            var mailCity = new City { ID = 11 };
            var customer = new Customer { ID = 1 };

            // Customer points to City twice: City pairs with City.Customers and MailCity with
            // City.Customers1, which is why city.Customers1 must stay empty.
            customer.City = city;
            customer.MailCity = mailCity;
            customer.BizCategory = new BizCategory { ID = 4 };
            customer.BusinessCategory = new BusinessCategory { ID = 5 };

            // The key names differ from the reference names in one place: BizCategory fills
            // BizCodeID.
            Assert.Equal(10, customer.CityID);
            Assert.Equal(11, customer.MailCityID);
            Assert.Equal(4, customer.BizCodeID);
            Assert.Equal(5, customer.BusinessCategoryID);
            Assert.Contains(customer, city.Customers);
            Assert.Contains(customer, mailCity.Customers1);
            Assert.Empty(city.Customers1);
            Assert.Contains(customer, customer.BizCategory.Customers);
            Assert.Contains(customer, customer.BusinessCategory.Customers);

            var department = new Department();
            var warning = new Warning();
            var vip = new VipContact();
            var product = new CustomerProduct();
            customer.Departments.Add(department);
            customer.Warnings.Add(warning);
            customer.VipContacts.Add(vip);
            customer.CustomerProducts.Add(product);
            Assert.Same(customer, department.Customer);
            Assert.Same(customer, warning.Customer);
            Assert.Same(customer, vip.Customer);
            Assert.Same(customer, product.Customer);

            var distribution = new CustomerDistribution { Customer = customer };
            var warningByCustomer = new WarningsByCustomer { Customer = customer };
            var message = new MessagesQueue { Customer = customer };
            var payWay = new CustomerPayWay { Customer = customer };
            Assert.Contains(distribution, customer.CustomerDistributions);
            Assert.Contains(warningByCustomer, customer.WarningsByCustomers);
            Assert.Contains(message, customer.MessagesQueues);
            Assert.Contains(payWay, customer.CustomerPayWays);

            // 99 differs from mailCity's ID 11, so the MailCity reference must be cleared while
            // the key keeps 99.
            customer.MailCityID = 99;
            Assert.Null(customer.MailCity);
            Assert.Equal(99, customer.MailCityID);
            Assert.Empty(mailCity.Customers1);

            // Clearing the reference must also null the nullable CityID.
            customer.City = null;
            Assert.Null(customer.CityID);
            Assert.Empty(city.Customers);

            // Adding a department that already belongs to one customer to another customer's list
            // must move it, so the first list no longer holds it.
            var moved = new Customer { ID = 2 };
            moved.Departments.Add(department);
            Assert.Same(moved, department.Customer);
            Assert.DoesNotContain(department, customer.Departments);
        }

        [Fact]
        public void CustomerRecordsOriginalValuesAndDropsThemOnUndo()
        {
            var city = new City { ID = 10 };
            var customer = new Customer { ID = 1, Title = "Mr" };
            customer.City = city;
            // City is linked before Tracked, so it counts as part of the loaded state that changes
            // are measured against.
            Tracked(customer);

            var otherCity = new City { ID = 12 };
            // The first change must record both the old reference and the old key 10, and the
            // newly referenced city must start tracking as well.
            customer.City = otherCity;

            Assert.Equal(ObjectState.Modified, customer.ChangeTracker.State);
            Assert.Same(city, customer.ChangeTracker.OriginalValues["City"]);
            Assert.Equal(10, customer.ChangeTracker.OriginalValues["CityID"]);
            Assert.True(otherCity.ChangeTracker.ChangeTrackingEnabled);

            // Going back to the original city by way of null must drop the City entry, yet the
            // CityID entry of 10 is expected to remain.
            customer.City = null;
            customer.City = city;
            Assert.False(customer.ChangeTracker.OriginalValues.ContainsKey("City"));
            Assert.Equal(10, customer.ChangeTracker.OriginalValues["CityID"]);

            // An add followed by a remove of the same product must cancel out, leaving neither an
            // added nor a removed entry.
            var product = new CustomerProduct();
            customer.CustomerProducts.Add(product);
            Assert.Contains(product, customer.ChangeTracker.ObjectsAddedToCollectionProperties["CustomerProducts"]);
            Assert.True(product.ChangeTracker.ChangeTrackingEnabled);
            customer.CustomerProducts.Remove(product);
            Assert.False(customer.ChangeTracker.ObjectsAddedToCollectionProperties.ContainsKey("CustomerProducts"));
            Assert.False(customer.ChangeTracker.ObjectsRemovedFromCollectionProperties.ContainsKey("CustomerProducts"));

            Assert.Throws<InvalidOperationException>(() => customer.Warnings = new TrackableCollection<Warning>());

            // An Added entity has no loaded values, so changing its City must record nothing.
            var added = new Customer();
            added.StartTracking();
            added.City = city;
            Assert.Empty(added.ChangeTracker.OriginalValues);
        }

        [Fact]
        public void DeletedCustomerLeavesNoLinks()
        {
            var city = new City { ID = 10 };
            // One city is both City and MailCity, so deletion has to take the customer out of both
            // city.Customers and city.Customers1.
            var customer = new Customer { ID = 1, City = city, MailCity = city };
            var department = new Department();
            var payWay = new CustomerPayWay();
            customer.Departments.Add(department);
            customer.CustomerPayWays.Add(payWay);
            Tracked(customer);

            // Deletion must detach the customer from both cities and from each child and record
            // the departments as removed. It must still hold the original City in OriginalValues.
            customer.ChangeTracker.State = ObjectState.Deleted;

            Assert.Null(customer.City);
            Assert.Null(customer.MailCity);
            Assert.Empty(city.Customers);
            Assert.Empty(city.Customers1);
            Assert.Null(department.Customer);
            Assert.Null(payWay.Customer);
            Assert.Contains(department, customer.ChangeTracker.ObjectsRemovedFromCollectionProperties["Departments"]);
            Assert.Same(city, customer.ChangeTracker.OriginalValues["City"]);
        }

        [Fact]
        public void DebitFollowsItsBankByStringKey()
        {
            // This runs the same cycle through a string key, SO_BankID: set the reference, break
            // it with a differing key, then restore it by adding to bank.Debits.
            var bank = new idxBank { ID = "12" };
            var debit = new Debit { ChargeNumber = 1 };

            debit.idxBank = bank;
            Assert.Equal("12", debit.SO_BankID);
            Assert.Contains(debit, bank.Debits);

            debit.SO_BankID = "13";
            Assert.Null(debit.idxBank);
            Assert.Equal("13", debit.SO_BankID);
            Assert.Empty(bank.Debits);

            bank.Debits.Add(debit);
            Assert.Same(bank, debit.idxBank);
            Assert.Equal("12", debit.SO_BankID);

            // Debit's guarded key is ChargeNumber. On deletion the string key must become null
            // along with the reference.
            Tracked(debit);
            Assert.Throws<InvalidOperationException>(() => debit.ChargeNumber = 2);
            debit.ChangeTracker.State = ObjectState.Deleted;
            Assert.Null(debit.idxBank);
            Assert.Null(debit.SO_BankID);
            Assert.Empty(bank.Debits);
        }

        [Fact]
        public void CallAndStepsKeepTheirLinks()
        {
            // Some key names differ from the reference names: ReasonsNoBilling sets
            // NoBillingReasonID and ReasonsNoDistribution sets NoDistributionReasonID.
            var call = new Call { ID = 1 };
            call.Department = new Department { ID = 2 };
            call.User = new User { ID = 3 };
            call.ReasonsNoBilling = new ReasonsNoBilling { ID = 4 };
            call.ReasonsNoDistribution = new ReasonsNoDistribution { ID = 5 };

            Assert.Equal(2, call.DepartmentID);
            Assert.Equal(3, call.UserID);
            Assert.Equal(4, call.NoBillingReasonID);
            Assert.Equal(5, call.NoDistributionReasonID);
            Assert.Contains(call, call.Department.Calls);
            Assert.Contains(call, call.User.Calls);
            Assert.Contains(call, call.ReasonsNoBilling.Calls);
            Assert.Contains(call, call.ReasonsNoDistribution.Calls);

            var step = new CallStep { ID = 1 };
            call.CallSteps.Add(step);
            Assert.Same(call, step.Call);
            Assert.Equal(1, step.CallID);

            var list = new DistributionsList { Call = call };
            var callMessage = new MessagesQueue { Call = call };
            Assert.Contains(list, call.DistributionsLists);
            Assert.Contains(callMessage, call.MessagesQueues);

            // On CallStep the asserted pairs are CallActionStatus to ActionStatusID,
            // EmergencyMessage to EmergencyID, Form (a Sheet) to FormID, UsersAction to ActionID
            // and QuestionAnswer to AnswerID.
            step.CallActionStatus = new CallActionStatus { ID = 6 };
            step.EmergencyMessage = new EmergencyMessage { ID = 7 };
            step.Form = new Sheet { ID = 8 };
            step.UsersAction = new UsersAction { ID = 9 };
            step.QuestionAnswer = new QuestionAnswer { ID = 10 };
            step.CallScript = new CallScript { ID = 11 };
            step.Question = new Question { ID = 12 };
            var stepMessage = new MessagesQueue();
            step.MessagesQueues.Add(stepMessage);

            Assert.Equal(6, step.ActionStatusID);
            Assert.Equal(7, step.EmergencyID);
            Assert.Equal(8, step.FormID);
            Assert.Equal(9, step.ActionID);
            Assert.Equal(10, step.AnswerID);
            Assert.Equal(11, step.CallScriptID);
            Assert.Equal(12, step.QuestionID);
            Assert.Contains(step, step.CallActionStatus.CallSteps);
            Assert.Contains(step, step.EmergencyMessage.CallSteps);
            Assert.Contains(step, step.Form.CallSteps);
            Assert.Contains(step, step.UsersAction.CallSteps);
            Assert.Contains(step, step.QuestionAnswer.CallSteps);
            Assert.Contains(step, step.CallScript.CallSteps);
            Assert.Contains(step, step.Question.CallSteps);
            Assert.Same(step, stepMessage.CallStep);

            step.FormID = 80;
            Assert.Null(step.Form);

            // A form is linked after Tracked, then the step is deleted. Its Call and FormID must
            // be cleared and it must leave both inverse lists, but CallID is expected to keep 1.
            var form = new Sheet { ID = 8 };
            Tracked(step);
            step.Form = form;
            step.ChangeTracker.State = ObjectState.Deleted;
            Assert.Null(step.Call);
            Assert.Null(step.FormID);
            Assert.Empty(form.CallSteps);
            Assert.Empty(call.CallSteps);
            Assert.Null(stepMessage.CallStep);
            Assert.Equal(1, step.CallID);

            // Deleting the call must clear its User and the Call reference of the list and message
            // linked to it.
            Tracked(call).ChangeTracker.State = ObjectState.Deleted;
            Assert.Null(call.User);
            Assert.Null(list.Call);
            Assert.Null(callMessage.Call);
        }

        [Fact]
        public void CallScriptAndQuestionsKeepTheirLinks()
        {
            var sheet = new Sheet { ID = 1 };
            var script = new CallScript { ID = 2, Form = sheet };
            Assert.Equal(1, script.FormID);
            Assert.Contains(script, sheet.CallScripts);

            var question = new Question { ID = 3 };
            script.Questions.Add(question);
            question.idxQuestion = new idxQuestion { ID = 4 };
            question.QuestionType = new QuestionType { ID = 5 };
            Assert.Same(script, question.CallScript);
            Assert.Equal(2, question.CallScriptID);
            Assert.Equal(4, question.ValueID);
            Assert.Equal(5, question.TypeID);
            Assert.Contains(question, question.idxQuestion.Questions);
            Assert.Contains(question, question.QuestionType.Questions);

            var answer = new QuestionAnswer { ID = 6 };
            // An answer points to two questions: Question pairs with QuestionAnswers and
            // NextQuestion with NextQuestionAnswers. So setting NextQuestion must leave
            // next.QuestionAnswers empty.
            var next = new Question { ID = 7 };
            question.QuestionAnswers.Add(answer);
            answer.NextQuestion = next;
            var warning = new WarningsByQuestion { Question = question };
            var step = new CallStep();
            // One step goes into both the script's and the question's CallSteps, and each list
            // must set its own reference on it.
            script.CallSteps.Add(step);
            question.CallSteps.Add(step);

            Assert.Same(question, answer.Question);
            Assert.Contains(answer, next.NextQuestionAnswers);
            Assert.Empty(next.QuestionAnswers);
            Assert.Contains(warning, question.WarningsByQuestions);
            Assert.Same(script, step.CallScript);
            Assert.Same(question, step.Question);

            // Deleting the question must clear the references held by its answer, warning and
            // step, and remove it from script.Questions. Deleting the script afterwards must clear
            // its Form and the step's CallScript.
            Tracked(question).ChangeTracker.State = ObjectState.Deleted;
            Assert.Null(answer.Question);
            Assert.Null(warning.Question);
            Assert.Null(step.Question);
            Assert.DoesNotContain(question, script.Questions);

            Tracked(script).ChangeTracker.State = ObjectState.Deleted;
            Assert.Null(script.Form);
            Assert.Empty(sheet.CallScripts);
            Assert.Null(step.CallScript);
        }

        [Fact]
        public void CallScriptTemplatesKeepTheirLinks()
        {
            // Template questions reach idxQuestion through QuestionValue, and template answers
            // reach idxAnswer through AnswerValue.
            var template = new CallScriptTemplate { ID = 1, Name = "Intake" };
            var question = new CallScriptTemplateQuestion { ID = 2 };
            template.CallScriptTemplateQuestions.Add(question);
            question.idxQuestion = new idxQuestion { ID = 3 };
            var answer = new CallScriptTemplateAnswer { ID = 4 };
            question.CallScriptTemplateAnswers.Add(answer);
            answer.idxAnswer = new idxAnswer { ID = 5 };

            Assert.Same(template, question.CallScriptTemplate);
            Assert.Equal(1, question.TemplateID);
            Assert.Equal(3, question.QuestionValue);
            Assert.Contains(question, question.idxQuestion.CallScriptTemplateQuestions);
            Assert.Same(question, answer.CallScriptTemplateQuestion);
            Assert.Equal(2, answer.QuestionID);
            Assert.Equal(5, answer.AnswerValue);
            Assert.Contains(answer, answer.idxAnswer.CallScriptTemplateAnswers);

            // After Tracked, an edit and a removal must give Modified. The removed question must
            // lose its template reference and be listed as removed.
            Tracked(template);
            template.Name = "Intake 2";
            template.CallScriptTemplateQuestions.Remove(question);
            Assert.Equal(ObjectState.Modified, template.ChangeTracker.State);
            Assert.Null(question.CallScriptTemplate);
            Assert.Contains(question, template.ChangeTracker.ObjectsRemovedFromCollectionProperties["CallScriptTemplateQuestions"]);

            // The question is already detached from its template. Deleting it must still clear
            // idxQuestion and empty its answers.
            Tracked(question).ChangeTracker.State = ObjectState.Deleted;
            Assert.Null(answer.CallScriptTemplateQuestion);
            Assert.Null(question.idxQuestion);
            Assert.Empty(question.CallScriptTemplateAnswers);
        }

        [Fact]
        public void CallDescriptionErrEditsAreTracked()
        {
            // ID and CallID are set before Tracked, so only the XmlString edit counts.
            var error = Tracked(new CallDescriptionErr { ID = 1, CallID = 2 });

            error.XmlString = "<call/>";

            Assert.Equal(ObjectState.Modified, error.ChangeTracker.State);
            Assert.Throws<InvalidOperationException>(() => error.ID = 3);
        }
    }
}
