using System;

namespace UiPath.WebAppDotNetHook
{
    internal interface IServerPipeFactory
    {
        IServerPipe Create(string endpointName);
    }

    /// <summary>
    /// The server end of a message-mode pipe: one client at a time, one message each way.
    /// </summary>
    internal interface IServerPipe : IDisposable
    {
        bool IsMessageComplete { get; }
        void WaitForConnection();
        void Disconnect();
        int Read(byte[] buffer, int offset, int count);
        void Write(byte[] buffer, int offset, int count);
    }
}
