/*
 * Dialogue settings that turn VN line debugging on whenever developer mode isn't OFF.
 */
using System;
using Dialogue;

namespace PRIRETRO
{
	[Serializable]
	public class PRIRETRODialogueSettings : IDialogueSettings
	{
		public bool VNLineDebugging => Env.Developer != DeveloperMode.OFF;
	}
}
