using System.CodeDom.Compiler;
using System.Configuration;
using System.ComponentModel;

namespace CreateVirtDirectory.My
{
	[GeneratedCode("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "9.0.0.0")]
	[EditorBrowsable(EditorBrowsableState.Advanced)]
	internal sealed class MySettings : ApplicationSettingsBase
	{
		private static MySettings defaultInstance = (MySettings)SettingsBase.Synchronized(new MySettings());

		public static MySettings Default
		{
			[System.Diagnostics.DebuggerNonUserCode]
			get
			{
				return defaultInstance;
			}
		}
	}
}
