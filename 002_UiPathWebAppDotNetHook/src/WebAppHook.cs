using System;
using System.IO;
using System.Text;
using System.Threading;

namespace UiPath.WebAppDotNetHook
{
    /// <summary>
    /// The hook's start: serves requests on the named pipe from a background thread.
    /// </summary>
    public static class WebAppHook
    {
        /// <summary>
        /// Called by the injector once the hook is loaded; returns 0 when the server started.
        /// </summary>
        public static int Start(string endpointName)
        {
            return Start(endpointName, new DefaultServerPipeFactory());
        }

        internal static int Start(string endpointName, IServerPipeFactory pipeFactory)
        {
            var thread = new Thread(() => Serve(endpointName, pipeFactory)) { IsBackground = true, Name = "WebAppDotNetHook server" };
            thread.Start();
            return 0;
        }

        private static void Serve(string endpointName, IServerPipeFactory pipeFactory)
        {
            var handler = new RequestHandler();
            try
            {
                using (IServerPipe pipe = pipeFactory.Create(endpointName))
                {
                    while (true)
                    {
                        pipe.WaitForConnection();
                        try
                        {
                            string request = ReadMessage(pipe);
                            if (request != null)
                            {
                                byte[] response = Encoding.UTF8.GetBytes(handler.ProcessRawRequest(request).GetAwaiter().GetResult());
                                pipe.Write(response, 0, response.Length);
                            }
                        }
                        catch (Exception e)
                        {
                            // One client's failure ends its connection, not the server.
                            WebAppLogger.Error($"WebAppHook request failed: {e}");
                        }
                        pipe.Disconnect();
                    }
                }
            }
            catch (Exception e)
            {
                WebAppLogger.Error($"WebAppHook server on {endpointName} stopped: {e}");
            }
        }

        /// <summary>
        /// Null when the client left before sending a whole message.
        /// </summary>
        private static string ReadMessage(IServerPipe pipe)
        {
            var message = new MemoryStream();
            var buffer = new byte[4096];
            do
            {
                int read = pipe.Read(buffer, 0, buffer.Length);
                if (read == 0)
                {
                    return null;
                }
                message.Write(buffer, 0, read);
            }
            while (!pipe.IsMessageComplete);
            return Encoding.UTF8.GetString(message.ToArray());
        }
    }
}
