/*
 * A modal window that gets a storage device for one player, or for any gamepad when Player is -1.
 * Activate either finishes at once with an existing valid device or starts a device choice. It can
 * also open in an error state that waits for input. Update shows a found device for about one
 * second before closing, and it switches to the error state if the choice ends with no valid
 * device. In the error state, A starts a new choice and B closes with Canceled set. Callers read
 * Done, Canceled and StorageDevice after the window closes.
 */
#region Using declarations

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;

using System;
using System.Text;
using System.Linq;

using XNaN.GUIs;
using XNaN.Managers;
using XNaN.Graphics;

#endregion

namespace XNaN.Screens.Storage
{
	public class Select : Window
	{
		public StorageDevice StorageDevice;
		public bool Done;
		public bool Canceled;
		/// <summary>
		/// -1 means no single player: in the error state the A and B buttons of all four gamepads
		/// are checked.
		/// </summary>
		public int Player = -1;
		public string CancelText = "Continue without storage";
		public string OpenWithStatus = "";
		public bool OpenWithChoose = false;
		/// <summary>
		/// When set, the window opens in the choose state only if no valid device is stored for
		/// Player.
		/// </summary>
		public bool OpenWithChooseIfNoneIsFound = false;
		private TextUIElement m_statusText;
		private TextUIElement m_buttonText;
		private bool m_error;
		private float m_timer;

		#region Properties

		/// <summary>
		/// These setters expect LoadContent to have already built the Background element and its
		/// children.
		/// </summary>
		public Texture2D Background { set { ((GraphicalUIElement)this.GUIRoot.Childs["Background"]).Texture = value; } }
		public Color TextColor { set {
			this.GUIRoot.Childs["Background"].Childs["Header"].Color = value;
			this.GUIRoot.Childs["Background"].Childs["Status"].Color = value;
			this.GUIRoot.Childs["Background"].Childs["Buttons"].Color = value;
		} }

		#endregion

		#region Load, Activate, Deactivate

		public override void LoadContent()
		{
			base.LoadContent();

			// A half-transparent black pixel stretched over the whole screen dims what is behind
			// the window.
			GraphicalUIElement blackOverlayGui = new GraphicalUIElement(Manager.Content.Engine.Load<Texture2D>("Graphic/Misc/Pixel"), new Vector2(0f, 0f));
			blackOverlayGui.Size = new Vector2(1f, 1f);
			blackOverlayGui.OriginType = SpriteOriginType.TopLeft;
			blackOverlayGui.Color = new Color(Color.Black, 0.5f);
			this.GUIRoot.Childs.Add("BackgroundBlack", blackOverlayGui);

			// Positions and sizes are fractions of the screen: the panel starts at the quarter
			// mark and covers the middle half.
			GraphicalUIElement background = new GraphicalUIElement(Manager.Content.Engine.Load<Texture2D>("Graphic/Misc/Pixel"), new Vector2(0.25f, 0.25f));
			background.Size = new Vector2(0.5f, 0.5f);
			background.OriginType = SpriteOriginType.TopLeft;
			background.Color = Color.White;
			this.GUIRoot.Childs.Add("Background", background);

			TextUIElement header = new TextUIElement(Manager.Graphic.Font, "Storage Select");
			header.OriginType = SpriteOriginType.TopLeft;
			header.Position = new Vector2(0.01f, 0.05f);
			header.Size = new Vector2(2f, 2f);
			header.Color = Color.Black;
			background.Childs.Add("Header", header);

			m_statusText = new TextUIElement(Manager.Graphic.Font, "Status: ");
			m_statusText.OriginType = SpriteOriginType.TopLeft;
			m_statusText.Position = new Vector2(0.01f, 0.15f);
			m_statusText.Size = new Vector2(1f, 1f);
			m_statusText.Color = Color.Black;
			background.Childs.Add("Status", m_statusText);

			m_buttonText = new TextUIElement(Manager.Graphic.Font, "[A] Choose new storage [B] Continue without storage");
			m_buttonText.OriginType = SpriteOriginType.TopLeft;
			m_buttonText.Position = new Vector2(0.01f, 0.4475f);
			m_buttonText.Size = new Vector2(1f, 1f);
			m_buttonText.Color = Color.Black;
			background.Childs.Add("Buttons", m_buttonText);
		}

		public override void Activate()
		{
			base.Activate();
			StorageDevice = null;
			Done = false;
			Canceled = false;
			m_buttonText.Text = "     Choose storage             " + CancelText;

			// Opening in the choose state is treated as an error state, so Update waits for A or B
			// instead of polling the storage manager.
			if (OpenWithChoose || (OpenWithChooseIfNoneIsFound && !Manager.Storage.IsValid(Player)))
			{
				m_error = true;

				// A custom status is wrapped to 0.48 of the viewport width, just under the panel's
				// 0.5 width.
				if (OpenWithStatus == string.Empty)
					m_statusText.Text = "Status: Choose";
				else
					m_statusText.Text = WrapText(OpenWithStatus, 0.48f);

				m_buttonText.Visible = true;
			}
			else if (Manager.Storage.IsValid(Player))
			{
				StorageDevice = Manager.Storage.Get(Player);
				Done = true;
				Canceled = false;
				// With a valid device already stored, the window closes inside Activate with Done
				// set and shows no prompt.
				Manager.Screen.CloseWindow();
			}
			else if (!Manager.Storage.IsChoosing)
			{
				Manager.Storage.ChooseStorage(Player);
				m_statusText.Text = "Status: Choosing storage...";
				m_buttonText.Visible = false;

				m_error = false;
				m_timer = 0f;
			}
		}

		public override void Deactivate()
		{
			base.Deactivate();
		}

		#endregion

		#region Utility

		/// <summary>
		/// Rebuilds the text word by word, starting a new line before any word that would reach the
		/// width limit. Example: with a limit of 100 pixels, a space of 5 and words of 40, 40 and
		/// 30, the first two fit (90 so far) and the third starts a new line because 90 + 30 is not
		/// less than 100.
		/// </summary>
		public string WrapText(string text, float width)
		{
			string[] originalLines = text.Split(' ');

			StringBuilder wrappedLines = new StringBuilder();

			float actual = 0f;
			float SPACE = Manager.Graphic.Font.MeasureString(" ").X;
			// The width is a fraction of the active camera's viewport width in pixels, matching
			// the font's pixel measurements.
			float MAXWIDTH = width * Manager.Camera.ActiveCamera.Viewport.Width;

			foreach (string item in originalLines)
			{
				Vector2 size = Manager.Graphic.Font.MeasureString(item);
				if (actual + size.X < MAXWIDTH)
				{
					wrappedLines.Append(item + " ");
					actual += size.X + SPACE;
				}
				else
				{
					wrappedLines.Append("\n" + item + " ");
					// The new line's running width begins with this word and its trailing space.
					actual = size.X + SPACE;
				}
			}

			return wrappedLines.ToString();
		}

		#endregion

		#region Update

		public override void Update(float deltaTime)
		{
			Manager.Storage.Update();
			if (!m_error)
			{
				if (!Manager.Storage.IsChoosing && Manager.Storage.IsValid(Player))
				{
					// The status text is set only on the first found frame, while the timer is
					// still exactly zero.
					if (m_timer == 0)
						m_statusText.Text = "Status: Found Storage";
					m_timer += deltaTime;
					// Waiting just over one second keeps the found message on screen before the
					// window closes.
					if (m_timer > 1f)
					{
						StorageDevice = Manager.Storage.Get(Player);
						Done = true;
						Canceled = false;
						Manager.Screen.CloseWindow();
					}
				}
				else if (!Manager.Storage.IsChoosing && !Manager.Storage.IsValid(Player))
				{
					// The choice has ended with no valid device, so the window switches to the
					// state that waits for A or B.
					m_statusText.Text = WrapText("Status: Error fetching storage device, please try again.", 0.48f);
					m_buttonText.Visible = true;
					m_error = true;
				}
			}
			else
			{
				// With Player at -1, gamepads 0 to 3 are checked. With Player at 2, only gamepad 2
				// is checked.
				int startLoop = 0, endLoop = 4;
				if (Player > -1)
				{
					startLoop = Player;
					endLoop = startLoop + 1;
				}
				for (int i = startLoop; i < endLoop; i++)
				{
					if (Manager.Input.IsGamePadButtonPressed(i, Buttons.A))
					{
						// The choice is made for Player, not for the gamepad index i that pressed
						// A.
						Manager.Storage.ChooseStorage(Player);
						m_statusText.Text = "Status: Choosing storage...";
						m_buttonText.Visible = false;

						m_error = false;
						m_timer = 0f;
					}
					if (Manager.Input.IsGamePadButtonPressed(i, Buttons.B))
					{
						StorageDevice = null;
						Done = true;
						Canceled = true;
						Manager.Screen.CloseWindow();
						// Stops checking the other gamepads once the window has been closed.
						break;
					}
				}
			}

			base.Update(deltaTime);
		}

		#endregion
	}
}
