/*
 * Watches the scene's QuantumConsole, opening it when a log of a type listed in AutoOpenOn arrives
 * unless Env.Developer equals Environment.Releaser, and checks keys each frame. When cheat mode is
 * on or Env.Developer isn't Environment.Releaser, F2 or the special button toggles the console.
 * Otherwise presses are counted: three quick ones followed by Q, W and E, or more than nine
 * including a special-button press, turn cheat mode on. A gap longer than clickdelay after the
 * last counted key clears the count and all flags.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Architecture;
using Cysharp.Threading.Tasks;
using QFSW.QC;
using QFSW.QC.Internal;
using UnityEngine;
using UnityEngine.InputSystem;

namespace PRIRETRO
{
	public class QuantumConsoleMono : MonoBehaviour
	{
		private QuantumConsole _quantumConsole;

		private QuantumConsole QuantumConsole
		{
			get
			{
				if (_quantumConsole == null)
				{
					_quantumConsole = FindObjectOfType<QuantumConsole>();
				}

				return _quantumConsole;
			}
		}

		[SerializeField] public List<LogType> AutoOpenOn;

		[SerializeField] private float clickdelay = 0.5f;
		[SerializeField] private float mainKeyClicked;
		/// <summary>
		/// Static, so every instance shares it; holds the Time.time of the last counted key.
		/// </summary>
		private static float lastClicktime;
		[SerializeField] private bool q;
		[SerializeField] private bool w;
		[SerializeField] private bool e;
		[SerializeField] private bool special;

		private IEnumerable GetLogTypes()
		{
			foreach (var value in Enum.GetValues(typeof(LogType)))
			{
				yield return value;
			}
		}

		private void Awake()
		{
			QuantumConsole.OnLog += OnConsoleLog;
		}
		private void OnDestroy()
		{
			QuantumConsole.OnLog -= OnConsoleLog;
		}
		private void OnConsoleLog(ILog consoleLog)
		{
			OnConsoleLogCore(consoleLog).Forget();
		}
		private async UniTask OnConsoleLogCore(ILog consoleLog)
		{
			// Moves to the main thread first, so Unity objects are touched from it whichever
			// thread raised OnLog.
			await UniTask.SwitchToMainThread();
			if (!AutoOpenOn.Any(es => es.Equals(consoleLog.Type))) return;
			if (!Env.Developer.Equals(Environment.Releaser) && !QuantumConsole.IsNull())
			{
				QuantumConsole.Activate(false);
			}
		}

		public void Update()
		{
			if (QuantumConsole == null) return;
			CheatKeyHandle();
		}

		public void CheatKeyHandle()
		{
			HandleCheatKey();
			HandleQWEKey();
			HandleSpecialKey();

			if (q && w && e && !Env.CheatMode)
			{
				TurnOnCheatMode();
			}
		}

		/// <summary>
		/// With clickdelay 0.5: F2 at 0, 0.3 and 0.6 gives a count of 3; Q at 0.9, W at 1.2 and E
		/// at 1.4 each renew the time, and cheat mode turns on in the E frame. A 0.6 gap instead
		/// clears everything in the first frame without F2, before HandleQWEKey looks at any key.
		/// </summary>
		private bool IsWithinDelay() => Time.time - lastClicktime < clickdelay;

		public void HandleCheatKey(bool fromSpecial = false)
		{
			if (!Keyboard.current.f2Key.wasPressedThisFrame && !fromSpecial)
			{
				if (mainKeyClicked > 0 && !IsWithinDelay())
				{
					mainKeyClicked = 0;
					q = false;
					w = false;
					e = false;
					special = false;
				}

				return;
			}

			if (Env.CheatMode || !Env.Developer.Equals(Environment.Releaser))
			{
				QuantumConsole.Toggle();
				return;
			}

			if (fromSpecial)
				special = true;
			mainKeyClicked++;

			// The first two presses only stamp the time; from the third on, a press inside
			// clickdelay keeps counting and a later one restarts the count at 1.
			if (mainKeyClicked is 1 or 2)
			{
				lastClicktime = Time.time;
				return;
			}

			if (mainKeyClicked < 3) return;

			if (IsWithinDelay())
			{
				lastClicktime = Time.time;
				return;
			}

			mainKeyClicked = 1;
			lastClicktime = Time.time;
		}

		private void HandleQWEKey()
		{
			if (mainKeyClicked < 3) return;
			if (Keyboard.current.qKey.wasPressedThisFrame)
			{
				lastClicktime = Time.time;
				q = true;
			}

			if (Keyboard.current.wKey.wasPressedThisFrame)
			{
				lastClicktime = Time.time;
				w = true;
			}

			if (Keyboard.current.eKey.wasPressedThisFrame)
			{
				lastClicktime = Time.time;
				e = true;
			}
		}

		private void HandleSpecialKey()
		{
			if (mainKeyClicked > 9 && special)
			{
				if (Env.CheatMode) return;
				TurnOnCheatMode();
			}
		}

		public void SpecialButtonClick()
		{
			HandleCheatKey(true);
		}

		public void TurnOnCheatMode()
		{
			Env.CheatMode = true;
			QuantumConsole.LogToConsole("Cheat mode activated!");
			QuantumConsole.Activate(true);
		}
	}
}
