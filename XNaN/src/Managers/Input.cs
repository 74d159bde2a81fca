#region Using declarations

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;

using System.Collections.Generic;

#endregion

namespace XNaN.Managers
{
	/// <summary>
	/// Class to manage various input devices.
	/// </summary>
	public class Input
	{
		#region Variables

		/// <summary>
		/// Saved states.
		/// </summary>
		private KeyboardState m_oldKeyboardState;
		private List<GamePadState> m_oldGamePadStates = new List<GamePadState>();

		/// <summary>
		/// Current states.
		/// </summary>
		private KeyboardState m_newKeyboardState;
		private List<GamePadState> m_newGamePadStates = new List<GamePadState>();

		/// <summary>
		/// True, if input manager is active.
		/// </summary>
		private bool m_active = true;

		#endregion

		#region Constructors

		/// <summary>
		/// Both lists get four entries here because StartUpdate and EndUpdate write by index 0 to
		/// 3; empty lists would throw on the first update.
		/// </summary>
		public Input()
		{
			this.m_newGamePadStates.Add(GamePad.GetState(PlayerIndex.One));
			this.m_newGamePadStates.Add(GamePad.GetState(PlayerIndex.Two));
			this.m_newGamePadStates.Add(GamePad.GetState(PlayerIndex.Three));
			this.m_newGamePadStates.Add(GamePad.GetState(PlayerIndex.Four));
			this.m_oldGamePadStates.Add(GamePad.GetState(PlayerIndex.One));
			this.m_oldGamePadStates.Add(GamePad.GetState(PlayerIndex.Two));
			this.m_oldGamePadStates.Add(GamePad.GetState(PlayerIndex.Three));
			this.m_oldGamePadStates.Add(GamePad.GetState(PlayerIndex.Four));
		}

		#endregion

		#region Properties
		
		/// <summary>
		/// True, if input manager is active.
		/// </summary>
		public bool Active { get { return this.m_active; } set { m_active = value; } }

		public KeyboardState NewKeyboardState { get { return m_newKeyboardState; } }
		public KeyboardState OldKeyboardState { get { return m_oldKeyboardState; } }

		/// <summary>
		/// Returns the live list, so callers can change the states this class compares.
		/// </summary>
		public List<GamePadState> NewGamePadStates { get { return m_newGamePadStates; } }
		public List<GamePadState> OldGamePadStates { get { return m_oldGamePadStates; } }

		#endregion

		#region Methods

		/// <summary>
		/// Starts input update by reading current keyboard and gamepad
		/// states.
		/// </summary>
		public void StartUpdate()
		{
			// While the Guide is shown or input is inactive, states are reset to nothing pressed.
			// Keys held at that moment report a release once, then a press again on resume.
			if (Guide.IsVisible || !m_active)
			{
				m_newKeyboardState = new KeyboardState();
				this.m_newGamePadStates[0] = new GamePadState();
				this.m_newGamePadStates[1] = new GamePadState();
				this.m_newGamePadStates[2] = new GamePadState();
				this.m_newGamePadStates[3] = new GamePadState();
			}
			else
			{
				m_newKeyboardState = Keyboard.GetState();

				this.m_newGamePadStates[0] = GamePad.GetState(PlayerIndex.One);
				this.m_newGamePadStates[1] = GamePad.GetState(PlayerIndex.Two);
				this.m_newGamePadStates[2] = GamePad.GetState(PlayerIndex.Three);
				this.m_newGamePadStates[3] = GamePad.GetState(PlayerIndex.Four);
			}
		}

		/// <summary>
		/// Ends input update by saving current keyboard and gamepad states.
		/// </summary>
		public void EndUpdate()
		{
			// Call this after all queries each frame, so the edge checks compare this frame
			// against the previous one. GamePadState is a struct, so these assignments copy.
			m_oldKeyboardState = m_newKeyboardState;

			this.m_oldGamePadStates[0] = this.m_newGamePadStates[0];
			this.m_oldGamePadStates[1] = this.m_newGamePadStates[1];
			this.m_oldGamePadStates[2] = this.m_newGamePadStates[2];
			this.m_oldGamePadStates[3] = this.m_newGamePadStates[3];
		}

		/// <summary>
		/// Determines whether the specified button has been pressed
		/// on the keyboard.
		/// </summary>
		public bool IsKeyboardButtonPressed(Keys key)
		{
			// True only on the first frame a key is down. Holding it down returns false
			// afterwards.
			if (m_newKeyboardState.IsKeyDown(key) && !m_oldKeyboardState.IsKeyDown(key))
				return true;

			return false;
		}

		/// <summary>
		/// Determines whether the specified button has been pressed
		/// on the specified gamepad.
		/// </summary>
		public bool IsGamePadButtonPressed(int gamePadId, Buttons button)
		{
			// gamePadId 0 to 3 maps to PlayerIndex One to Four. Any other value throws.
			GamePadState newGamePadState = this.m_newGamePadStates[gamePadId];
			if (newGamePadState.IsButtonDown(button))
				if (!this.m_oldGamePadStates[gamePadId].IsButtonDown(button))
					return true;
			return false;
		}

		/// <summary>
		/// Determines whether the specified button has been released
		/// on the keyboard.
		/// </summary>
		public bool IsKeyboardButtonReleased(Keys key)
		{
			if (!m_newKeyboardState.IsKeyDown(key) && m_oldKeyboardState.IsKeyDown(key))
				return true;

			return false;
		}

		/// <summary>
		/// Determines whether the specified button has been releaed
		/// on the gamepad.
		/// </summary>
		public bool IsGamePadButtonReleased(int gamePadId, Buttons button)
		{
			GamePadState newGamePadState = this.m_newGamePadStates[gamePadId];
			if (!newGamePadState.IsButtonDown(button))
				if (this.m_oldGamePadStates[gamePadId].IsButtonDown(button))
					return true;
			return false;
		}

		#endregion
	}
}
