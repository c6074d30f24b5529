using System.CodeDom.Compiler;
using System.Configuration;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using App.Resources;

namespace Streaming;

[GeneratedCode("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "17.14.0.0")]
[CompilerGenerated]
internal sealed class AppSettings : ApplicationSettingsBase
{
	private static AppSettings defaultInstance = (AppSettings)Synchronized(new AppSettings());

	public static AppSettings GetInstance()
	{
		return defaultInstance;
	}

	[ApplicationScopedSetting]
	[DebuggerNonUserCode]
	[DefaultSettingValue("")]
	public string ConfigValue
	{
		get
		{
			return (string)this[StringTable.CachedString320()];
		}
	}
}
