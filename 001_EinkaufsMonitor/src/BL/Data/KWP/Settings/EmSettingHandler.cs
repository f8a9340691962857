/*
 * Registers the entries of EmDefinitions.Defaults with the settings service, one
 * EnsureSettingIsAvailable call per entry, when EnsureSettings runs.
 */
using EinkaufsMonitor.Setting;
using SolmeRo.Common.Interfaces;

namespace EinkaufsMonitor.BL.Data.KWP.Settings
{
	public class EmSettingHandler : ISettingHandler
	{
		private readonly ISettingsService _settingsService;
		public EmSettingHandler(ISettingsService settingsService)
		{
			_settingsService = settingsService;
		}
		public void EnsureSettings()
		{
			var list = EmDefinitions.Defaults;
			foreach (var setting in list)
			{
				_settingsService.EnsureSettingIsAvailable(setting);
			}
		}
	}
}
