using System;
using System.Windows.Forms;
using UiPath.WinFormsDotNetHook;

namespace Examples
{
    /// <summary>
    /// Plays a WinForms app that the hook is loaded into, and asks the hook for control names.
    /// </summary>
    internal static class WinFormsExample
    {
        public static void Run()
        {
            // The form is disposed, with its controls, when the block ends.
            using (var form = new Form { Name = "mainForm", Text = "WinForms hook example" })
            {
                var okButton = new Button { Name = "okButton", Text = "OK" };
                var userName = new TextBox { Name = "userNameTextBox", Top = 40 };
                // This control has no Name, to show what the hook answers for an unnamed control.
                var unnamed = new Label { Text = "no name", Top = 80 };
                form.Controls.AddRange(new Control[] { okButton, userName, unnamed });
                // The form is shown so every control has a window before its handle is read.
                form.Show();

                foreach (Control control in new Control[] { form, okButton, userName, unnamed })
                {
                    // ToInt32 throws OverflowException for a handle that does not fit in 32 bits.
                    int handle = control.Handle.ToInt32();
                    Console.WriteLine($"{control.GetType().Name} handle={handle}: '{WinFormsTools.GetControlName(handle)}'");
                }
                // Handle 0, and a number that belongs to no control, show the answer for a lookup
                // that fails.
                Console.WriteLine($"handle=0: '{WinFormsTools.GetControlName(0)}'");
                Console.WriteLine($"handle=12345 (no control): '{WinFormsTools.GetControlName(12345)}'");
                form.Close();
            }
        }
    }
}
