/*
 * Maps a native window handle to the WinForms control behind it and returns that control's Name,
 * logging through Trace and returning an empty string when the handle is zero, no control matches,
 * or the name is null.
 */
using System;
using System.Windows.Forms;
using System.Diagnostics;


namespace UiPath.WinFormsDotNetHook
{
	public class WinFormsTools
	{
		public static string GetControlName(int windowHandle)
		{
			if (windowHandle == 0)
			{
				Trace.TraceError("WinFormsDotNetHook.GetControlName: window handle is NULL");
				return string.Empty;
			}

			// Control.FromHandle yields null when the handle belongs to no WinForms control
			// created in this process.
			Control control = Control.FromHandle(new IntPtr(windowHandle));
			if (control == null)
			{
				Trace.TraceError(
					string.Format("WinFormsDotNetHook.GetControlName: Control.FromHandle({0}) failed to find a WinForms control, returning empty string", windowHandle));
				return string.Empty;
			}

			Trace.TraceInformation(
				string.Format("WinFormsDotNetHook.GetControlName: control.type='{0}'",control.GetType() ));

			string controlName = control.Name;
			if (controlName == null)
			{
				Trace.TraceInformation("WinFormsDotNetHook.GetControlName: out_controlName is null, setting to string.Empty");
				controlName = string.Empty;
			}
			return controlName;
		}
	}
}
