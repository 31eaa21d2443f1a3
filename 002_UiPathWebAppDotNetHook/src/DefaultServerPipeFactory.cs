/*
 * Provides the named pipe server behind IServerPipe. The factory makes a new pipe for each
 * endpoint name, and each DefaultServerPipe forwards every call to the one NamedPipeServerStream
 * it owns until Dispose.
 */
using System.IO.Pipes;

namespace UiPath.WebAppDotNetHook
{
    internal class DefaultServerPipeFactory : IServerPipeFactory
    {
        public virtual IServerPipe Create(string endpointName)
        {
            return new DefaultServerPipe(endpointName);
        }
    }

    internal class DefaultServerPipe : IServerPipe
    {
        private NamedPipeServerStream _pipeServer;

        public bool IsMessageComplete => _pipeServer.IsMessageComplete;

        public DefaultServerPipe(string endpointName)
        {
            // One instance, duplex, message mode and asynchronous. With a limit of one, a second
            // server on the same name cannot be created while this one exists. Message mode is
            // what gives IsMessageComplete meaning when one message spans several Read calls.
            _pipeServer = new NamedPipeServerStream(
                endpointName,
                PipeDirection.InOut,
                1,
                PipeTransmissionMode.Message,
                PipeOptions.Asynchronous);
        }

        /// <summary>
        /// Can be called more than once; afterwards the stream field is null, so the other members
        /// must not be called.
        /// </summary>
        public virtual void Dispose()
        {
            if (_pipeServer != null)
            {
                _pipeServer.Dispose();
            }

            _pipeServer = null;
        }

        public virtual void WaitForConnection()
        {
            _pipeServer.WaitForConnection();
        }

        public virtual void Disconnect()
        {
            _pipeServer.Disconnect();
        }

        public virtual int Read(byte[] buffer, int offset, int count)
        {
            return _pipeServer.Read(buffer, offset, count);
        }

        public virtual void Write(byte[] buffer, int offset, int count)
        {
            _pipeServer.Write(buffer, offset, count);
        }
    }
}
