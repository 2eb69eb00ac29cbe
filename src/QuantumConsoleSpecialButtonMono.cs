/*
 * Forwards a UI button click to the scene's QuantumConsoleMono, looked up with FindObjectOfType
 * until found and then cached; each click counts as an F2 press marked special, and a missing
 * target only logs a warning.
 */
using Architecture;
using UnityEngine;
using UnityEngine.UI;

namespace PRIRETRO
{
	public class QuantumConsoleSpecialButtonMono : MonoBehaviour
	{
		private QuantumConsoleMono _quantumConsoleMono;

		private QuantumConsoleMono QuantumConsoleMono
		{
			get
			{
				if (_quantumConsoleMono == null)
				{
					_quantumConsoleMono = FindObjectOfType<QuantumConsoleMono>();
				}

				return _quantumConsoleMono;
			}
		}
		public void ButtonClick()
		{
			if (QuantumConsoleMono == null)
			{
				Debug.LogWarning("Can't find QuantumConsoleMono on the scene", this);
			}
			QuantumConsoleMono?.SpecialButtonClick();
		}
	}
}
