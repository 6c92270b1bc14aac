// A stand-in for SQL Server: accepts TCP connections on 127.0.0.1 and serves each one on its own thread.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace SqlServerStandIn
{
    public class Server : IDisposable
    {
        private readonly Database database = new Database();
        private readonly List<TcpClient> clients = new List<TcpClient>();
        private TcpListener listener;
        private Thread acceptThread;
        private volatile bool stopping;

        public int Port { get; private set; }

        public Server(params string[] schemaFiles)
        {
            foreach (string file in schemaFiles)
            {
                this.database.LoadSchema(file);
            }
        }

        /// <summary>
        /// Starts listening on 127.0.0.1; port 0 takes a free port. Returns the port.
        /// </summary>
        public int Start(int port)
        {
            // Binds only to the loopback address, so unlike SQL Server it cannot be reached from
            // another machine.
            this.listener = new TcpListener(IPAddress.Loopback, port);
            this.listener.Start();
            this.Port = ((IPEndPoint)this.listener.LocalEndpoint).Port;
            this.acceptThread = new Thread(this.AcceptLoop) { IsBackground = true, Name = "tds-accept" };
            this.acceptThread.Start();
            return this.Port;
        }

        private void AcceptLoop()
        {
            while (!this.stopping)
            {
                TcpClient client;
                try
                {
                    client = this.listener.AcceptTcpClient();
                }
                catch (SocketException)
                {
                    return;
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
                lock (this.clients)
                {
                    this.clients.Add(client);
                }
                Thread thread = new Thread(() => this.Serve(client)) { IsBackground = true, Name = "tds-session" };
                thread.Start();
            }
        }

        private void Serve(TcpClient client)
        {
            try
            {
                client.NoDelay = true;
                new Session(client.GetStream(), this.database).Run();
            }
            catch (Exception ex)
            {
                if (!this.stopping)
                {
                    Console.Error.WriteLine("session ended: " + ex.Message);
                }
            }
            finally
            {
                client.Close();
                lock (this.clients)
                {
                    this.clients.Remove(client);
                }
            }
        }

        public void Stop()
        {
            this.stopping = true;
            if (this.listener != null)
            {
                this.listener.Stop();
            }
            lock (this.clients)
            {
                foreach (TcpClient client in this.clients)
                {
                    client.Close();
                }
            }
        }

        public void Dispose()
        {
            this.Stop();
            this.acceptThread?.Join(1000);
            this.database.Dispose();
        }
    }
}
