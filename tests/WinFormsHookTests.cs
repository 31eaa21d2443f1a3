using System.Windows.Forms;
using UiPath.WinFormsDotNetHook;
using Xunit;

namespace Tests
{
    public class WinFormsHookTests
    {
        [Fact]
        public void GetControlName_NamesControlsFromTheirHandles()
        {
            using (var form = new Form { Name = "mainForm" })
            {
                var named = new Button { Name = "okButton" };
                var unnamed = new Label();
                form.Controls.AddRange(new Control[] { named, unnamed });
                // Creates the handles so the lookups below can find the controls.
                form.CreateControl();

                Assert.Equal("mainForm", WinFormsTools.GetControlName(form.Handle.ToInt32()));
                Assert.Equal("okButton", WinFormsTools.GetControlName(named.Handle.ToInt32()));
                // An unnamed control, a zero handle and a handle with no control all give an empty
                // string.
                Assert.Equal("", WinFormsTools.GetControlName(unnamed.Handle.ToInt32()));
                Assert.Equal("", WinFormsTools.GetControlName(0));
                Assert.Equal("", WinFormsTools.GetControlName(12345));
            }
        }
    }
}
