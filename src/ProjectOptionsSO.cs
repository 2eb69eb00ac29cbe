/*
 * Creatable ScriptableObject options asset that currently declares no fields.
 */
using System;
using UnityEngine;

namespace PRIRETRO
{
	[Serializable]
	[CreateAssetMenu(fileName = "ProjectOptionsSO", menuName = "SO/Settings/ProjectOptionsSO")]
	public class ProjectOptionsSO : ScriptableObject
	{
	}
}
