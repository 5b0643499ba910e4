/*
 * Answers tests with canned HTTP replies on a loopback port the system picks. The constructor
 * starts listening and hands Serve to a pool thread. Serve takes connections one at a time, keeps
 * each request line, skips the headers and writes the current Status and Body. Tests may change
 * Status and Body between requests, and Dispose stops the listener, which ends the loop.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace wellevia.Tests
{
    /// <summary>
    /// A one-answer-per-connection HTTP listener on 127.0.0.1 that records the last request line.
    /// </summary>
    internal sealed class TestServer : IDisposable
    {
        /// <summary>
        /// Port 0 lets the system pick a free port.
        /// </summary>
        private readonly TcpListener m_Listener = new TcpListener(IPAddress.Loopback, 0);

        internal TestServer(string status, byte[] body)
        {
            Status = status;
            Body = body;
            m_Listener.Start();
            Task.Run(Serve);
        }

        internal string Status { get; set; }
        internal byte[] Body { get; set; }
        internal string RequestLine { get; private set; }
        internal int Port => ((IPEndPoint)m_Listener.LocalEndpoint).Port;
        internal string Address => "http://127.0.0.1:" + Port;

        private void Serve()
        {
            try
            {
                while (true)
                {
                    using (TcpClient client = m_Listener.AcceptTcpClient())
                    using (NetworkStream stream = client.GetStream())
                    {
                        StreamReader reader = new StreamReader(stream, Encoding.ASCII);
                        RequestLine = reader.ReadLine();
                        // Skips header lines up to the blank line; a request body is never read.
                        while (!string.IsNullOrEmpty(reader.ReadLine()))
                        {
                        }

                        byte[] head = Encoding.ASCII.GetBytes($"HTTP/1.1 {Status}\r\nContent-Length: {Body.Length}\r\nConnection: close\r\n\r\n");
                        stream.Write(head, 0, head.Length);
                        stream.Write(Body, 0, Body.Length);
                    }
                }
            }
            catch (Exception)
            {
                // the listener was stopped
            }
        }

        public void Dispose()
        {
            // Makes the blocked AcceptTcpClient throw, which ends Serve through its catch.
            m_Listener.Stop();
        }
    }
}
