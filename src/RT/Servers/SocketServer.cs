/*
 * Runs a TCP listener whose background accept thread keeps one current client in shared fields for
 * Send; each client gets a receive thread that cuts ASCII text into delimiter-separated frames for
 * the callback. A new client closes the previous one first, and a receive loop clears the shared
 * fields only while its session is still current. Start calls Stop first, so it can be called
 * again to rebind.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Aitex.Core.RT.Log;

namespace EFEM.RT.Servers
{
    /// <summary>
    /// TCP listener for the host. One session at a time: a new client replaces the current one.
    /// Incoming text is cut into frames at the delimiter, and each frame goes to the callback;
    /// outgoing messages get the same delimiter.
    /// </summary>
    public class SocketServer
    {
        private readonly IServerCallback _callback;
        private readonly string _delimiter;
        private int _port;
        private TcpListener _listener;
        private TcpClient _client;
        private string _sessionId;
        private readonly object _locker = new object();

        public SocketServer(IServerCallback callback, int port, string delimiter)
        {
            _callback = callback;
            _port = port;
            _delimiter = delimiter;
        }

        public bool Start(string host, int port)
        {
            try
            {
                // Stopping first releases the previous listener and client, so a second Start on
                // the same endpoint does not fail because the old listener still holds the port.
                Stop();
                _port = port;
                _listener = new TcpListener(IPAddress.Parse(host), _port);
                _listener.Start();
                // The thread takes this listener as its argument, not the field; when Stop stops
                // it, AcceptTcpClient throws and that loop returns.
                new Thread(AcceptLoop) { IsBackground = true, Name = "SocketServer" }.Start(_listener);
                return true;
            }
            catch (Exception ex)
            {
                LOG.Write(ex);
                return false;
            }
        }

        public void Stop()
        {
            _listener?.Stop();
            _listener = null;
            CloseClient();
        }

        public bool Send(string msg)
        {
            // Reading the field once means a CloseClient on another thread cannot null it between
            // the check and the write; a closed client throws instead, which is logged and gives
            // false.
            TcpClient client = _client;
            if (client == null)
                return false;
            try
            {
                byte[] data = Encoding.ASCII.GetBytes(msg + _delimiter);
                lock (_locker)
                    client.GetStream().Write(data, 0, data.Length);
                return true;
            }
            catch (Exception ex)
            {
                LOG.Write(ex);
                return false;
            }
        }

        private void AcceptLoop(object state)
        {
            var listener = (TcpListener)state;
            while (true)
            {
                TcpClient client;
                try
                {
                    client = listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return;
                }

                CloseClient();
                string sessionId = client.Client.RemoteEndPoint.ToString();
                _client = client;
                _sessionId = sessionId;
                _callback.OnConnected(sessionId);
                new Thread(() => ReceiveLoop(client, sessionId)) { IsBackground = true, Name = "SocketSession" }.Start();
            }
        }

        private void ReceiveLoop(TcpClient client, string sessionId)
        {
            var buffer = new byte[4096];
            var pending = new StringBuilder();
            try
            {
                NetworkStream stream = client.GetStream();
                int count;
                while ((count = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    pending.Append(Encoding.ASCII.GetString(buffer, 0, count));
                    string text = pending.ToString();
                    int index;
                    // The delimiter must not be empty, or IndexOf finds it at 0 forever. With
                    // delimiter ";" and "A;B;C" received, frames A and B go to the callback and
                    // "C" stays pending until a later read brings its delimiter; back-to-back
                    // delimiters yield empty frames, which are skipped.
                    while ((index = text.IndexOf(_delimiter, StringComparison.Ordinal)) >= 0)
                    {
                        string frame = text.Substring(0, index);
                        text = text.Substring(index + _delimiter.Length);
                        if (frame.Length > 0)
                            _callback.OnReceived(frame);
                    }
                    pending.Clear().Append(text);
                }
            }
            catch (Exception)
            {
            }

            client.Close();
            // Only a session that is still current clears the shared fields; a replaced one leaves
            // the newer client alone, but OnDisconnected is still raised for it.
            if (_sessionId == sessionId)
            {
                _client = null;
                _sessionId = null;
            }
            _callback.OnDisconnected(sessionId);
        }

        private void CloseClient()
        {
            TcpClient client = _client;
            _client = null;
            _sessionId = null;
            client?.Close();
        }
    }
}
