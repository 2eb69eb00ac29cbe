/*
 * Holds the process-wide developer mode behind a lazily created async reactive property. A
 * separate flag makes the getter report OFF until something assigns the mode.
 */
using Cysharp.Threading.Tasks;

namespace PRIRETRO
{
	public static class Environment { public const DeveloperMode Releaser = DeveloperMode.OFF; }

	public class Env
	{
		private static bool                   _devModeUserSet;
		private static AsyncReactiveProperty<DeveloperMode> _devMode;
		public static  bool                   CheatMode;

		public static DeveloperMode Developer
		{
			get
			{
				_devMode ??= new AsyncReactiveProperty<DeveloperMode>(DeveloperMode.OFF);
				// The property is created on first read, but the stored value is returned only
				// after a setter call has set _devModeUserSet.
				return _devModeUserSet ? _devMode : DeveloperMode.OFF;
			}
			set
			{
				_devModeUserSet = true;
				_devMode ??= new AsyncReactiveProperty<DeveloperMode>(DeveloperMode.OFF);
				_devMode.Value  = value;
			}
		}
	}
}
