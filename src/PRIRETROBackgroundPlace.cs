/*
 * Background controller component with no members beyond its base class.
 */
using Background;

namespace PRIRETRO
{
	public class PRIRETROBackgroundPlace : BackgroundControllerMono
	{
		
	}
}
