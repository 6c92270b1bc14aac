// A stand-in for SQL Server: serves TDS on 127.0.0.1 and runs tables and procedures on SQLite.
using System;
using System.Collections.Generic;
using System.Threading;

namespace SqlServerStandIn
{
    public static class Program
    {
        /// <summary>
        /// Usage: SqlServerStandIn [--port N | N] schema.sql...
        /// </summary>
        public static int Main(string[] args)
        {
            int port = 1433;
            List<string> files = new List<string>();
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--port" && i + 1 < args.Length)
                {
                    port = int.Parse(args[++i]);
                }
                else if (i == 0 && int.TryParse(args[i], out int first))
                {
                    port = first;
                }
                else
                {
                    files.Add(args[i]);
                }
            }
            Server server = new Server(files.ToArray());
            Console.WriteLine("SQL Server stand-in listening on 127.0.0.1," + server.Start(port));
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
