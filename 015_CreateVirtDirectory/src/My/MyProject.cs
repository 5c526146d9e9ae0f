using System.CodeDom.Compiler;
using System.ComponentModel;
using Microsoft.VisualBasic.ApplicationServices;

namespace CreateVirtDirectory.My
{
	[GeneratedCode("MyTemplate", "8.0.0.0")]
	[EditorBrowsable(EditorBrowsableState.Never)]
	internal class MyApplication : ConsoleApplicationBase
	{
	}

	[GeneratedCode("MyTemplate", "8.0.0.0")]
	internal static class MyProject
	{
		private static readonly MyApplication m_AppObjectProvider = new MyApplication();

		internal static MyApplication Application
		{
			get
			{
				return m_AppObjectProvider;
			}
		}
	}
}
