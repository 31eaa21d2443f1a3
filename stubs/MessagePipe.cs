// Stand-in for Windows message-mode named pipes, which Linux doesn't have: an in-process pipe that
// the web app hook serves through its IServerPipeFactory/IServerPipe, and a client call for the
// host (one request in, one response out). It references the hook, so examples/ and tests/ compile
// it as a linked source file.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UiPath.WebAppDotNetHook;

namespace MessagePipes
{
    internal class MessagePipeFactory : IServerPipeFactory
    {
        public IServerPipe Create(string endpointName)
        {
            var pipe = new MessagePipe();
            if (!MessagePipe.s_endpoints.TryAdd(endpointName, pipe))
            {
                throw new InvalidOperationException($"pipe {endpointName} already exists");
            }
            return pipe;
        }
    }

    internal class MessagePipe : IServerPipe
    {
        internal static readonly ConcurrentDictionary<string, MessagePipe> s_endpoints = new ConcurrentDictionary<string, MessagePipe>();

        private class Connection
        {
            public byte[] Request;
            public int Position;
            public int ChunkSize;
            public readonly TaskCompletionSource<string> Response = new TaskCompletionSource<string>();
        }

        private readonly BlockingCollection<Connection> _clients = new BlockingCollection<Connection>();
        private Connection _current;

        /// <summary>
        /// Sends one request and waits for its response. A null request connects and leaves at
        /// once. The server reads at most chunkSize bytes of the message at a time.
        /// </summary>
        public static string Call(string endpointName, string request, int chunkSize = int.MaxValue, int timeoutMs = 30000)
        {
            var watch = Stopwatch.StartNew();
            MessagePipe pipe;
            while (!s_endpoints.TryGetValue(endpointName, out pipe))
            {
                if (watch.ElapsedMilliseconds > timeoutMs)
                {
                    throw new TimeoutException($"no pipe named {endpointName}");
                }
                Thread.Sleep(10);
            }
            var connection = new Connection { Request = request == null ? null : Encoding.UTF8.GetBytes(request), ChunkSize = chunkSize };
            pipe._clients.Add(connection);
            if (!connection.Response.Task.Wait(timeoutMs))
            {
                throw new TimeoutException($"no response on {endpointName}");
            }
            return connection.Response.Task.Result;
        }

        public bool IsMessageComplete => _current.Request == null || _current.Position == _current.Request.Length;

        public void WaitForConnection()
        {
            _current = _clients.Take();
        }

        public int Read(byte[] buffer, int offset, int count)
        {
            if (_current.Request == null)
            {
                return 0;
            }
            int read = Math.Min(Math.Min(count, _current.ChunkSize), _current.Request.Length - _current.Position);
            Array.Copy(_current.Request, _current.Position, buffer, offset, read);
            _current.Position += read;
            return read;
        }

        public void Write(byte[] buffer, int offset, int count)
        {
            _current.Response.TrySetResult(Encoding.UTF8.GetString(buffer, offset, count));
        }

        public void Disconnect()
        {
            _current.Response.TrySetResult(null);
            _current = null;
        }

        public void Dispose()
        {
            foreach (var endpoint in s_endpoints)
            {
                if (endpoint.Value == this)
                {
                    s_endpoints.TryRemove(endpoint.Key, out _);
                }
            }
        }
    }
}
