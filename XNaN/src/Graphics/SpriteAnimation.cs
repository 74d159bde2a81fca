/*
 * Holds one named animation of a Sprite: a strip of frames on a SpriteSheet starting at Position,
 * played at FramesPerSecond, with named events tied to frame numbers. When created from a name or
 * from XML, an animation registers itself in its owner's Animations dictionary, and the Name
 * setter re-keys that entry. Start resets the clock from Manager.GameTime. Update advances
 * CurrentFrame by whole elapsed frame periods and records the events crossed, which
 * CheckTriggeredEvents reads until the next Update. Save writes the same XML attributes the XML
 * constructor reads.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using XNaN.Managers;

namespace XNaN.Graphics
{
	public class SpriteAnimationEvent
	{
		public int Frame;
		public string Name = "";

		public SpriteAnimationEvent(string name, int frame)
		{
			Name = name;
			Frame = frame;
		}
	}

	public class SpriteAnimation
	{
		public IntVector2 Position = new IntVector2();
		public SpriteSheet SpriteSheet;

		private Sprite m_ownerSprite;
		private string m_cName = "";

		//Animation
		private int m_iNumberOfFrames = 1;
		public float FramesPerSecond = 0;
		private double m_startTime;
		public int CurrentFrame = 0;
		private List<SpriteAnimationEvent> m_events = new List<SpriteAnimationEvent>();
		/// <summary>
		/// Holds the names of events crossed during the most recent Update only. It is cleared at
		/// the start of every Update.
		/// </summary>
		private List<string> m_eventsTriggered = new List<string>();
		private bool m_loop = true;
		private bool m_finished;

		//Properties
		public string Sheet
		{
			get
			{
				return (SpriteSheet == null) ? "NULL" : SpriteSheet.Name;
			}
			set
			{
				// Looks the sheet up by name in the sprite manager. An unknown name throws from
				// the dictionary indexer.
				SpriteSheet = Manager.Sprite.Sheets[value];
			}
		}

		public string Name
		{
			get
			{
				return m_cName;
			}
			set
			{
				// The old key is removed before the new one is added, so the owner keeps one entry
				// for this animation. Add throws if another animation already uses the new name.
				m_ownerSprite.Animations.Remove(m_cName);
				m_cName = value;
				m_ownerSprite.Animations.Add(m_cName, this);
			}
		}

		public int X
		{
			get { return Position.X; }
			set { Position.X = value; }
		}

		public int Y
		{
			get { return Position.Y; }
			set { Position.Y = value; }
		}

		public int NumberOfFrames
		{
			get { return m_iNumberOfFrames; }
			set { m_iNumberOfFrames = value; }
		}

		public bool IsLoop
		{
			get { return m_loop; }
			set { m_loop = value; }
		}

		public bool IsFinished
		{
			get { return m_finished; }
			set { m_finished = value; }
		}

		public SpriteAnimation(Sprite owner, string animationName)
		{
			m_ownerSprite = owner;
			m_cName = animationName;
			Position = new IntVector2(0, 0);
			m_iNumberOfFrames = 1;
			FramesPerSecond = 0;

			//Add animation to sprite animation
			m_ownerSprite.Animations.Add(animationName, this);
		}

		public SpriteAnimation()
		{

		}

		//create animation
		public SpriteAnimation(Sprite owner, XmlNode node)
		{
			string name = "";

			//load each attribute
			foreach (XmlAttribute attribute in node.Attributes)
			{
				switch (attribute.Name)
				{
					case "Name":
						name = attribute.Value;
						m_cName = attribute.Value;
						break;
					case "NumberOfFrames":
						m_iNumberOfFrames = Convert.ToInt32(attribute.Value);
						break;
					case "FramesPerSecond":
						FramesPerSecond = Convert.ToSingle(attribute.Value);
						break;
					case "X":
						Position.X = Convert.ToInt32(attribute.Value);
						break;
					case "Y":
						Position.Y = Convert.ToInt32(attribute.Value);
						break;
					case "SpriteSheet":
						SpriteSheet = Manager.Sprite.Sheets[attribute.Value];
						break;
				}
			}

			m_ownerSprite = owner;
			// Registered under the Name attribute, or under an empty key if that attribute is
			// absent. Registration waits until the loop ends, so attribute order does not matter.
			owner.Animations.Add(name, this);

			foreach (XmlNode childNode in node.ChildNodes)
			{
				if (childNode.Name == "Event")
				{
					CreateEvent(childNode);
				}
			}
		}

		private void CreateEvent(XmlNode node)
		{
			string name = "";

			foreach (XmlAttribute attribute in node.Attributes)
			{
				switch (attribute.Name)
				{
					case "Name":
						name = attribute.Value;
						break;
					case "Frame":
						// An event is added at the moment its Frame attribute is read, using the
						// Name seen so far. Name must therefore come before Frame in the element,
						// or the event gets an empty name.
						m_events.Add(new SpriteAnimationEvent(name, Convert.ToInt32(attribute.Value)));
						break;
				}
			}
		}

		public SpriteAnimation(SpriteAnimation toCopy, Sprite owner)
		{
			m_cName = toCopy.m_cName;
			m_ownerSprite = owner;
			Position = toCopy.Position;
			m_iNumberOfFrames = toCopy.m_iNumberOfFrames;
			FramesPerSecond = toCopy.FramesPerSecond;
			CurrentFrame = 0;
			SpriteSheet = toCopy.SpriteSheet;
			// The events list is shared with the source, not duplicated. Loop and finished state
			// are reset, and the copy is not added to the owner's Animations.
			m_events = toCopy.m_events;
			m_loop = true;
			m_finished = false;
		}

		public void Draw(ref SingleRectangle destinationRectangle, float rotation, float depth, float cameraDistance,
										 Color colorTint, SpriteOriginType origin, bool cameraRelative, SpriteEffects flipEffect)
		{
			SpriteSheet.Draw(Position, ref destinationRectangle, CurrentFrame, rotation, depth, cameraDistance,
											 colorTint, origin, cameraRelative, flipEffect);
		}

		public void Draw(ref Vector2 destinationPosition, ref Vector2 scale, float rotation, float depth, float cameraDistance,
										 Color colorTint, SpriteOriginType origin, bool cameraRelative, SpriteEffects flipEffect)
		{
			// Sheet frame sizes are converted at 1000 pixels per unit, so a 64-pixel frame at
			// scale 1 spans 0.064 units.
			SingleRectangle rectangle = new SingleRectangle(destinationPosition.X, destinationPosition.Y,
															SpriteSheet.SpriteWidth / 1000.0f * scale.X, SpriteSheet.SpriteHeight / 1000.0f * scale.Y);
			SpriteSheet.Draw(Position, ref rectangle, CurrentFrame, rotation, depth, cameraDistance,
											 colorTint, origin, cameraRelative, flipEffect);
		}

		public void Start()
		{
			// Update measures elapsed time from this timestamp, so calling Start restarts timing
			// from frame 0.
			m_startTime = Manager.GameTime.TotalGameTime.TotalSeconds;
			CurrentFrame = 0;
			m_finished = false;
		}

		//update animations information, including frames and events
		public void Update(float deltaTime)
		{
			m_eventsTriggered.Clear();

			if (!m_finished)
			{
				double time = Manager.GameTime.TotalGameTime.TotalSeconds - m_startTime;

				// With FramesPerSecond at 0 the float period is infinite, so this test never
				// passes and the frame never advances.
				if (time > (1 / FramesPerSecond))
				{
					// Example: at 10 fps with 0.35 s elapsed, framesToJump is 3 and m_startTime
					// moves forward 0.3 s, carrying the 0.05 s remainder into the next Update.
					// With 4 frames and CurrentFrame 2, a looping animation lands on frame 1,
					// while a non-looping one stops on frame 3 and is marked finished.
					int framesToJump = (int)(time / (1 / FramesPerSecond));

					if (m_loop == false && CurrentFrame + framesToJump >= m_iNumberOfFrames)
					{
						m_finished = true;
						CurrentFrame = m_iNumberOfFrames - 1;
					}
					else
					{
						CurrentFrame = (CurrentFrame + framesToJump) % m_iNumberOfFrames;
					}

					m_startTime += framesToJump * (1 / FramesPerSecond);

					//Check if event was triggered
					foreach (SpriteAnimationEvent toTest in m_events)
					{
						// Matches event frames passed in this step, measured from the new
						// CurrentFrame. Continuing the example (new frame 1, jump 3, 4 frames),
						// the first range covers frames 0 and 1 and the wrap term covers frame 3.
						if (toTest.Frame > CurrentFrame - framesToJump && toTest.Frame <= CurrentFrame || toTest.Frame > CurrentFrame - framesToJump + m_iNumberOfFrames)
						{
							m_eventsTriggered.Add(toTest.Name);
						}
					}
				}
			}
		}

		/// <summary>
		/// Returns true if the named event fired in the latest Update. The comparison is exact and
		/// case-sensitive.
		/// </summary>
		public bool CheckTriggeredEvents(string triggeredEvent)
		{
			if (m_eventsTriggered.Count > 0)
			{
				foreach (string returnString in m_eventsTriggered)
				{
					if (returnString == triggeredEvent)
						return true;
				}
			}

			return false;
		}

		public void Save(XmlTextWriter writer)
		{
			writer.WriteStartElement("Animation");
			writer.WriteAttributeString("Name", m_cName);
			writer.WriteAttributeString("X", Position.X.ToString());
			writer.WriteAttributeString("Y", Position.Y.ToString());
			writer.WriteAttributeString("NumberOfFrames", m_iNumberOfFrames.ToString());
			writer.WriteAttributeString("FramesPerSecond", FramesPerSecond.ToString());
			writer.WriteAttributeString("SpriteSheet", SpriteSheet.Name);

			foreach (SpriteAnimationEvent toTest in m_events)
			{
				writer.WriteStartElement("Event");
				writer.WriteAttributeString("Name", toTest.Name);
				writer.WriteAttributeString("Frame", toTest.Frame.ToString());
				writer.WriteEndElement();
			}

			writer.WriteEndElement();
		}
	}
}
