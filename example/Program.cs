/*
 * Builds a small customer graph, starts change tracking, edits it and prints what the tracker
 * recorded. It then sends the graph through DataContractSerializer, marks the received copy
 * deleted, and prints how its links and removals were reported. Next it prints sample results of
 * the IO parse, escape and validation helpers. Last it writes two log rows through stored
 * procedures, calls a procedure name that does not exist, reads the log table back and prints the
 * server time, so those steps need a reachable database.
 */
using System;
using System.Collections.Specialized;
using System.Data;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using AldaTix;
using AldaTix.BLL;

namespace AldaTix.Example
{
    /// <summary>
    /// Shows each part of the library once: a tracked customer graph, sending it across a service
    /// boundary, IO parsing and escaping, stored procedures through SqlProviders1 on the SQL
    /// Server stand-in, and the server time.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            // Two cities exist so that moving the customer from one to the other gives the tracker
            // a replaced reference to record.
            var telAviv = new City { ID = 1 };
            var haifa = new City { ID = 2 };
            var customer = new Customer { ID = 100, Title = "Mr", City = telAviv };
            customer.Departments.Add(new Department { ID = 10 });
            customer.Departments.Add(new Department { ID = 11 });
            // The state is pinned to Unchanged before tracking starts, so the state printed below
            // reflects only the Title and City edits made afterwards.
            customer.ChangeTracker.State = ObjectState.Unchanged;
            customer.StartTracking();
            customer.Title = "Dr";
            customer.City = haifa;
            Console.WriteLine("Customer state: {0}, CityID: {1}", customer.ChangeTracker.State, customer.CityID);
            PrintOriginalValues(customer);

            // The related types carry DataContract with IsReference set, so the serializer writes
            // each shared object once and can follow the customer, city and department cycles
            // without looping.
            var serializer = new DataContractSerializer(typeof(Customer));
            Customer received;
            using (var stream = new MemoryStream())
            {
                serializer.WriteObject(stream, customer);
                // WriteObject leaves the stream positioned at its end, and ReadObject would find
                // nothing to read without this rewind.
                stream.Position = 0;
                received = (Customer)serializer.ReadObject(stream);
            }
            // The original City is read back as an object, so this cast needs the tracker's
            // recorded values to travel with the graph.
            Console.WriteLine("Received: tracking {0}, state {1}, original City ID {2}",
                received.ChangeTracker.ChangeTrackingEnabled, received.ChangeTracker.State,
                ((City)received.ChangeTracker.OriginalValues["City"]).ID);
            // The printout then checks whether moving the copy to Deleted detached its City, how
            // many departments remain, and how many removed departments lost their back reference.
            received.ChangeTracker.State = ObjectState.Deleted;
            Console.WriteLine("Deleted: City {0}, departments {1}, departments without customer {2}",
                received.City == null ? "detached" : "still set", received.Departments.Count,
                received.ChangeTracker.ObjectsRemovedFromCollectionProperties["Departments"].Cast<Department>().Count(d => d.Customer == null));

            Console.WriteLine("IO: Num(\"42\")={0}, Bool(\"True\")={1}, DateT(\"12/31/2025\")={2:yyyy-MM-dd}, Html={3}, Js={4}, Valid.Num(\"12a\")={5}",
                IO.Input.Num("42"), IO.Input.Bool("True"), IO.Input.DateT("12/31/2025"),
                IO.Output.Html("<b>\"Alda\"</b>"), IO.Output.Js("it's \"quoted\""), IO.Valid.Num("12a"));

            var sql = new SqlProviders1();
            // The connection string comes from the first command-line argument, else the
            // ALDATIX_SQL environment variable, else the fixed default. An environment variable
            // that is set but empty is used as is.
            sql.RawConnectionString = args.Length > 0 ? args[0]
                : Environment.GetEnvironmentVariable("ALDATIX_SQL")
                ?? "Data Source=127.0.0.1,14330;Initial Catalog=AldaTix;User ID=sa;Password=example;Pooling=false";
            // Parameters are name/value pairs whose keys carry the @ prefix of the procedure's
            // parameter names.
            sql.LoadFromSql("sp_set_logs", new ListDictionary { { "@mess_desc", "Example started" } });
            sql.LoadFromSql("sp_set_logs", new ListDictionary { { "@mess_desc", "Customer " + customer.ID + " sent" } });
            // The row count is read straight off the returned table, so this call has to hand back
            // a table, not null, for a procedure name that does not exist.
            DataTable missing = sql.LoadFromSqlDataTable("sp_no_such_procedure", new ListDictionary { { "@id", 1 } });
            Console.WriteLine("Missing procedure gave {0} rows; log table:", missing.Rows.Count);
            // Null stands for a call with no parameters.
            foreach (DataRow row in sql.LoadFromSqlDataTable("sp_get_logs", null).Rows)
            {
                // ItemArray holds each cell as an object, and string.Join prints DBNull cells as
                // empty text.
                Console.WriteLine("  {0}", string.Join(" | ", row.ItemArray));
            }

            Console.WriteLine("Server time (UTC): {0:yyyy-MM-dd HH:mm:ss}", new ServerDateTime().ServerTime());
        }

        /// <summary>
        /// City has no ToString override, so originals that are cities print by ID. Other values,
        /// such as the old Title, print as themselves, and a null original prints as empty text.
        /// </summary>
        private static void PrintOriginalValues(Customer customer)
        {
            foreach (var original in customer.ChangeTracker.OriginalValues)
            {
                var city = original.Value as City;
                Console.WriteLine("  original {0} = {1}", original.Key, city != null ? "City " + city.ID : original.Value);
            }
        }
    }
}
