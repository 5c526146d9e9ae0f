/*
 * Looks up the local IIS web service through ADSI using late-bound COM calls, finds the first site
 * whose ServerComment matches either of two names regardless of case, and creates a virtual
 * directory under that site's ROOT that points at a fixed folder under the LAYOUTS template path.
 * Every member is resolved by name only at run time, so a misspelt property shows up as an
 * exception rather than a build error. Errors while creating the directory end in a warning
 * message box. If no site matches, a different warning is shown, and if the service or schema
 * object is Nothing the method simply returns.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using CreateVirtDirectory.My;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;

namespace CreateVirtDirectory
{
	[StandardModule]
	internal sealed class CreateVirtualDirectory
	{
		/// <summary>
		/// COM objects obtained through GetObject are used from this thread, so Main runs in a
		/// single-threaded apartment.
		/// </summary>
		[STAThread]
		public static void Main()
		{
			IEnumerator oWebAppIds = null;
			object oWebApp;
			object oSchema;
			object[] aoParam = new object[2];
			object oThisWebAppObj;
			object strPath;
			object strThisWebAppPath;
			object strThisWebAppName;
			string sIISpath;
			string strVDirPath;
			// Reading index 0 with no command-line arguments throws, and the catch below discards
			// that, so the program still runs without arguments.
			try
			{
				string sSearch = Conversions.ToString(CreateVirtDirectory.My.MyProject.Application.CommandLineArgs[0]);
			}
			catch (Exception ex)
			{
				ProjectData.SetProjectError(ex);
				ProjectData.ClearProjectError();
			}
			// sIISpath only feeds the folder path in strPath, while strVDirPath is the directory
			// name passed to Create under ROOT, which Create may write back.
			sIISpath = "15";
			strVDirPath = "_layouts\\Belvovan";
			// The folder path is built from sIISpath, so with "15" it ends in web server
			// extensions\15\TEMPLATE\LAYOUTS\Belvovan.
			strPath = "C:\\Program Files\\Common Files\\Microsoft Shared\\web server extensions\\" + sIISpath + "\\TEMPLATE\\LAYOUTS\\Belvovan";
			strThisWebAppPath = "";
			bool flFound = false;
			oWebApp = RuntimeHelpers.GetObjectValue(Interaction.GetObject("IIS://localhost/W3SVC", null));
			if (!Information.IsNothing(RuntimeHelpers.GetObjectValue(oWebApp)))
			{
				// Schema is read from the service object as a path string and bound again with
				// GetObject to get the class schema object.
				oSchema = RuntimeHelpers.GetObjectValue(Interaction.GetObject(Conversions.ToString(RuntimeHelpers.GetObjectValue(NewLateBinding.LateGet(oWebApp, null, "Schema", new object[0], null, null, null))), null));
				if (!Information.IsNothing(RuntimeHelpers.GetObjectValue(oSchema)))
				{
					aoParam[0] = RuntimeHelpers.GetObjectValue(NewLateBinding.LateGet(oSchema, null, "MandatoryProperties", new object[0], null, null, null));
					aoParam[1] = RuntimeHelpers.GetObjectValue(NewLateBinding.LateGet(oSchema, null, "OptionalProperties", new object[0], null, null, null));
					try
					{
						// Each child of W3SVC is visited; a child lacking ServerComment makes
						// LateGet throw, and the inner catch skips it.
						oWebAppIds = ((IEnumerable)oWebApp).GetEnumerator();
						while (oWebAppIds.MoveNext())
						{
							oThisWebAppObj = RuntimeHelpers.GetObjectValue(oWebAppIds.Current);
							try
							{
								strThisWebAppName = RuntimeHelpers.GetObjectValue(NewLateBinding.LateGet(oThisWebAppObj, null, "ServerComment", new object[0], null, null, null));
								// UCase makes the match case-insensitive, so "ControlPoint"
								// becomes "CONTROLPOINT" and matches; the break keeps only the
								// first matching site.
								if (Conversions.ToBoolean(Operators.OrObject(Operators.CompareObjectEqual(RuntimeHelpers.GetObjectValue(NewLateBinding.LateGet(null, typeof(Strings), "UCase", new object[] { RuntimeHelpers.GetObjectValue(strThisWebAppName) }, null, null, null)), "BELVOVAN", false), Operators.CompareObjectEqual(RuntimeHelpers.GetObjectValue(NewLateBinding.LateGet(null, typeof(Strings), "UCase", new object[] { RuntimeHelpers.GetObjectValue(strThisWebAppName) }, null, null, null)), "CONTROLPOINT", false))))
								{
									flFound = true;
									strThisWebAppPath = RuntimeHelpers.GetObjectValue(NewLateBinding.LateGet(oThisWebAppObj, null, "AdsPath", new object[0], null, null, null));
									break;
								}
							}
							catch (Exception ex)
							{
								ProjectData.SetProjectError(ex);
								ProjectData.ClearProjectError();
							}
						}
					}
					finally
					{
						// The finally disposes the enumerator even when the break leaves the loop
						// early.
						if (oWebAppIds is IDisposable)
						{
							(oWebAppIds as IDisposable).Dispose();
						}
					}
					if (flFound)
					{
						try
						{
							strThisWebAppPath = Operators.ConcatenateObject(strThisWebAppPath, "/ROOT");
							oThisWebAppObj = RuntimeHelpers.GetObjectValue(Interaction.GetObject(Conversions.ToString(strThisWebAppPath), null));
							if (Information.IsNothing(RuntimeHelpers.GetObjectValue(oThisWebAppObj)))
							{
								return;
							}
							object[] aoCreateArgs = new object[] { "IISWebVirtualDir", strVDirPath };
							// Only the second Create argument is allowed to be copied back, so a
							// name changed by Create is read back into strVDirPath.
							bool[] afCopyBack = new bool[] { false, true };
							object oNewVDir = NewLateBinding.LateGet(oThisWebAppObj, null, "Create", aoCreateArgs, null, null, afCopyBack);
							if (afCopyBack[1])
							{
								strVDirPath = Conversions.ToString(RuntimeHelpers.GetObjectValue(aoCreateArgs[1]));
							}
							// oWebApp is reused here to hold the newly created virtual directory.
							oWebApp = RuntimeHelpers.GetObjectValue(oNewVDir);
							if (Information.IsNothing(RuntimeHelpers.GetObjectValue(oWebApp)))
							{
								return;
							}
							// The properties are set in memory and only take effect when the first
							// SetInfo writes the directory to the metabase. AppCreate needs that
							// saved directory before it runs, and the second SetInfo commits the
							// application settings.
							NewLateBinding.LateSet(oWebApp, null, "Path", new object[] { strPath }, null, null);
							NewLateBinding.LateSet(oWebApp, null, "AppFriendlyName", new object[] { "Belvovan" }, null, null);
							NewLateBinding.LateSet(oWebApp, null, "AccessRead", new object[] { true }, null, null);
							NewLateBinding.LateSet(oWebApp, null, "AccessScript", new object[] { true }, null, null);
							NewLateBinding.LateSet(oWebApp, null, "EnableDirBrowsing", new object[] { false }, null, null);
							NewLateBinding.LateSet(oWebApp, null, "EnableDefaultDoc", new object[] { true }, null, null);
							NewLateBinding.LateSet(oWebApp, null, "DefaultDoc", new object[] { "default.aspx" }, null, null);
							NewLateBinding.LateCall(oWebApp, null, "SetInfo", new object[0], null, null, null, true);
							NewLateBinding.LateCall(oWebApp, null, "AppCreate", new object[] { true }, null, null, null, true);
							NewLateBinding.LateCall(oWebApp, null, "SetInfo", new object[0], null, null, null, true);
						}
						catch (Exception ex)
						{
							// This catch receives failures from binding ROOT, from Create, and
							// from every property set or call, and it shows the exception's
							// message in the warning.
							ProjectData.SetProjectError(ex);
							Interaction.MsgBox("Warning: Failed to create the Belvovan Virtual Directory. " + "\r\n" + ex.Message + "\r\n\r\nYou may have to create the Virtual Directory manually through IIS Manager.", MsgBoxStyle.Exclamation);
							ProjectData.ClearProjectError();
						}
					}
					else
					{
						// This warning is shown when no site with either name was found.
						Interaction.MsgBox("Warning: Failed to create the Belvovan Virtual Directoy. " + "\r\nThe ControlPoint Web Application was not found." + "\r\n\r\nYou may have to create the Virtual Directory manually through IIS Manager.", MsgBoxStyle.Exclamation);
					}
				}
			}
		}
	}
}
