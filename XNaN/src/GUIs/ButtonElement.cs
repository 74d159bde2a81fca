using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using XNaN.Graphics;

namespace XNaN.GUIs
{
	/// <summary>
	/// A clickable graphical element whose label is a child text element stored under the key
	/// "Text".
	/// </summary>
	public class ButtonElement : GraphicalUIElement
	{
		/// <summary>
		/// The Text show on the button.
		/// </summary>
		public string ButtonText
		{
			get { return m_textElement.Text; }
			set { m_textElement.Text = value; }
		}
		/// <summary>
		/// The textElement.
		/// </summary>
		public TextUIElement ButtonTextElement { get { return m_textElement; } }
		private TextUIElement m_textElement;

		/// <summary>
		/// The id for this button, used to send to event calls
		/// </summary>
		public string Id
		{
			get { return m_id; }
			set { m_id = value; }
		}
		private string m_id;

		/// <summary>
		/// If this button raises events
		/// </summary>
		public bool Enabled
		{
			get { return m_enabled; }
			set { m_enabled = value; }
		}
		/// <summary>
		/// New buttons raise events until this is set to false.
		/// </summary>
		private bool m_enabled = true;

		/// <summary>
		/// Creates a new Button.
		/// </summary>
		/// <param name="text">The text to show on the button</param>
		/// <param name="id">The id if this button</param>
		/// <param name="buttonTexture">The button texture</param>
		public ButtonElement(String text, String id, Texture2D buttonTexture)
			: base(buttonTexture)
		{
			// This reads the graphics manager's font, so Manager.Graphic must be set up before any
			// button is created.
			m_textElement = new TextUIElement(Manager.Graphic.Font, text);
			Childs.Add("Text", m_textElement);
			m_id = id;
		}
         
        public ButtonElement(String text, String id, Sprite buttonSprite)
            : base(buttonSprite)
        {
            m_textElement = new TextUIElement(Manager.Graphic.Font, text);
            Childs.Add("Text", m_textElement);
            m_id = id;
        }
	}
}
