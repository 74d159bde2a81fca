/*
 * Represents a single map tile: grid coordinates, blocking and shadow flags, acceleration values,
 * an optional sprite and a set of upper-case tags. Tiles are built from a template with new
 * coordinates, from a sprite, or from an XML element belonging to a theme. When loading from XML,
 * the tags BLOCKED and NOSHADOW override the flags. Changing X or Y clears Updated, the flag kept
 * alongside CalculatedPosition.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using XNaN.Graphics;

namespace XNaN.Objects
{
	public class Tile
	{
		private int m_x;
		private int m_y;
		public bool Blocked = false;
		private Sprite m_sprite;
		private List<string> m_attributes = new List<string>();
		private string m_name;
		private string m_themeName;

		private float m_accelerationForce = 2.6f;
		private float m_deAccelerationForce = 4.0f;

		//calculated one time only
		public Vector2 CalculatedPosition = Vector2.Zero;
		public bool CastShadow = true;
		/// <summary>
		/// Cleared by the X and Y setters; nothing here sets it to true.
		/// </summary>
		public bool Updated = false;

		//Properties
		public string Name
		{
			get { return m_name; }
			set { m_name = value; }
		}

		public string ThemeName
		{
			get { return m_themeName; }
			set { m_themeName = value; }
		}

		public int X
		{
			get
			{
				return m_x;
			}
			set
			{
				m_x = value;
				Updated = false;
			}
		}

		public int Y
		{
			get
			{
				return m_y;
			}
			set
			{
				Updated = false;
				m_y = value;
			}
		}

		public float AccelerationForce
		{
			get { return m_accelerationForce; }
			set { m_accelerationForce = value; }
		}

		public float DeAccelerationForce
		{
			get { return m_deAccelerationForce; }
			set { m_deAccelerationForce = value; }
		}

		public Sprite Sprite
		{
			get { return m_sprite; }
			set { m_sprite = value; }
		}

		public Tile()
		{

		}

		public Tile(Tile toCopy, int x, int y)
		{
			m_x = x;
			m_y = y;
			Blocked = toCopy.Blocked;
			CastShadow = toCopy.CastShadow;

			if (toCopy.m_sprite != null)
			{
				// Fetches a fresh copy of the named template from the sprite manager instead of
				// reusing the source tile's sprite object. The name must exist in
				// Manager.Sprite.Sprites.
				m_sprite = Manager.Sprite.GetSpriteCopy(toCopy.m_sprite.Name);
				m_sprite.ChangeAnimation("BASE", true);
			}

			m_accelerationForce = toCopy.m_accelerationForce;
			m_deAccelerationForce = toCopy.m_deAccelerationForce;
			m_name = toCopy.m_name;
			m_themeName = toCopy.m_themeName;
			// Uses a new list, so tags added later to one tile do not change the other.
			m_attributes = new List<string>(toCopy.m_attributes);
		}

		public Tile(Sprite sprite)
		{
			m_sprite = sprite;
			// Requires a non-null sprite, since ChangeAnimation is called on it.
			m_sprite.ChangeAnimation("BASE", true);
		}

		public Tile(int x, int y, Sprite sprite)
		{
			m_x = x;
			m_y = y;
			m_sprite = sprite;
			m_sprite.ChangeAnimation("BASE", true);
		}

		//Create a tile from a backup file
		public Tile(XmlNode node, string themeName)
		{
			m_themeName = themeName;

			foreach (XmlAttribute attribute in node.Attributes)
			{
				switch (attribute.Name)
				{
					case "Name":
						m_name = attribute.Value;
						break;
					case "Sprite":
						// An empty Sprite value means no sprite, matching what Save writes when
						// m_sprite is null.
						if (attribute.Value != "")
						{
							m_sprite = Manager.Sprite.GetSpriteCopy(attribute.Value);
							//Force for multisprite object
							m_sprite.ChangeAnimation("BASE", true);
						}
						break;
					case "Blocked":
						Blocked = bool.Parse(attribute.Value);
						break;
					case "AccelerationForce":
						m_accelerationForce = float.Parse(attribute.Value, CultureInfo.InvariantCulture);
						break;
					case "DeAccelerationForce":
						m_deAccelerationForce = float.Parse(attribute.Value, CultureInfo.InvariantCulture);
						break;
					case "Attributes":
						{
							string attributes = attribute.Value;

							// Tags are stored upper-cased, so "Blocked,NoShadow" becomes BLOCKED
							// and NOSHADOW. A single non-empty value becomes one tag, and an empty
							// value adds none.
							if (attributes.Contains(","))
							{
								attributes = attribute.Value;
								string[] splitAttributes = attributes.Split(',');

								foreach (string s in splitAttributes)
								{
									m_attributes.Add(s.ToUpper());
								}
							}
							else
							{
								if (attributes.Length > 0)
								{
									m_attributes.Add(attributes.ToUpper());
								}
							}
						}
						break;
				}
			}

			// Runs after all attributes are read, so the tag wins regardless of attribute order,
			// even over Blocked="False".
			if (HasAttribute("BLOCKED"))
			{
				Blocked = true;
			}
			if (HasAttribute("NOSHADOW"))
			{
				CastShadow = false;
			}
		}

		/// <summary>
		/// Upper-casing the query makes the match case-insensitive against the stored upper-case
		/// tags.
		/// </summary>
		public bool HasAttribute(string attribute)
		{
			if (m_attributes.Contains(attribute.ToUpper()))
			{
				return true;
			}
			return false;
		}

		public void Save(XmlWriter writer)
		{
			//Write off base info
			writer.WriteStartElement("Tile");
			// Numbers use the invariant culture so the constructor's invariant float.Parse can
			// read them back. Blocked is written as True or False, which bool.Parse accepts.
			writer.WriteAttributeString("X", m_x.ToString(CultureInfo.InvariantCulture));
			writer.WriteAttributeString("Y", m_y.ToString(CultureInfo.InvariantCulture));
			writer.WriteAttributeString("Sprite", m_sprite != null ? m_sprite.Name : "");
			writer.WriteAttributeString("Blocked", Blocked.ToString());
			writer.WriteAttributeString("AccelerationForce", m_accelerationForce.ToString(CultureInfo.InvariantCulture));
			writer.WriteAttributeString("DeAccelerationForce", m_deAccelerationForce.ToString(CultureInfo.InvariantCulture));

			//end element
			writer.WriteEndElement();
		}
	}
}
