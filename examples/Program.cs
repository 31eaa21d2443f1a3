using System;

namespace Examples
{
    internal static class Program
    {
        /// <summary>
        /// The Windows Forms examples need a single-threaded apartment on the main thread.
        /// </summary>
        [STAThread]
        private static int Main(string[] args)
        {
            // No argument gives an empty mode, which falls through to the usage message.
            string mode = args.Length > 0 ? args[0] : "";
            switch (mode)
            {
                case "winforms": WinFormsExample.Run(); return 0;
                case "portable": PortableExample.Run(); return 0;
                case "recorder": RecorderExample.Run(); return 0;
                case "webapp": WebAppExample.Run(); return 0;
                default:
                    // Exit code 2 for a missing or unknown mode, while every known mode returns 0.
                    Console.Error.WriteLine("usage: Examples.exe winforms|portable|recorder|webapp");
                    return 2;
            }
        }
    }
}
