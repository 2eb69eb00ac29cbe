/*
 * ScriptableObject audio library asset that adds nothing to BaseAudioLibrary.
 */
using Architecture;
using UnityEngine;

namespace PRIRETRO
{
	[CreateAssetMenu(fileName = "PRIRETROAudioLibrary", menuName = "SO/Library/PRIRETROAudioLibrary")]
	public class PRIRETROAudioLibrary : BaseAudioLibrary
	{
	}
}
