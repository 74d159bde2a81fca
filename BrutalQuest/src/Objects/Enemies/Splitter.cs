/*
 * An enemy that wanders in a straight line, bounces off obstacles, and bites any character it
 * touches. When it dies, it splits into two smaller enemies. The constructor sets size, hit box,
 * health, speed and colour for each EnemyType, and Spawn picks a random starting heading. Update
 * runs a two-state machine: state 0 wanders and state 1 attacks. CollisionHit moves it between
 * those states or reflects its heading. Died places two copies of the next smaller type through
 * the EnemyManager: the green line goes 1 to 3 and the red line goes 1 to 4.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using XNaN;
using XNaN.GUIs;
using XNaN.Graphics;
using XNaN.Objects;
using XNaN.Objects.Collision;
using XNaN.Objects.Lights;
using XNaN.Objects.Network;

namespace BrutalQuest.Objects.Enemies
{
	public class Splitter : Enemy
	{
		/// <summary>
		/// Behaviour state: 0 wanders along m_direction and 1 stays on m_characterToAttack and
		/// attacks. CollisionHit enters state 1, and Update falls back to 0 when the target is
		/// lost.
		/// </summary>
		private int m_state;
		private System.Random m_random = new System.Random(); 
		/// <summary>
		/// Unit heading used while wandering. Spawn replaces it with a random angle, and
		/// CollisionHit mirrors one or both of its components when it hits a wall.
		/// </summary>
		private Vector2 m_direction = Vector2.UnitX;
		private Character m_characterToAttack;

		public Splitter(EnemyType enemyType) : base(enemyType, 100, 5.0f, 500.0f, 3.0f, 100.0f, 2000.0f, 10.0f, 0.2f)
		{
			Sprite = Manager.Sprite.GetSpriteCopy("EnemySplitter");
			Sprite.ChangeAnimation("BASE", true);
			Alpha = 0.75f;
			// Default enemy parameters. Every type handled by the switch below overrides them, so
			// they only remain for other types.
			SetEnemyParameters(1, 0.25f);

			// Each step down the chain shrinks Size, hit box and health. The red variants move
			// faster and have one more, smaller step (RedSplitter4).
			switch (enemyType)
			{
				case EnemyType.Splitter1:
					Size = new Vector2(1.0f, 1.0f);
					HitBoxSize = new Vector2(0.8f, 0.8f);
					SetHealthParameters(150, 150, 150);
					SetEnemyParameters(2, 0.5f);
					BloodColor = Color.LightGreen;					
					Color = BloodColor;
					break;
				case EnemyType.Splitter2:
					Size = new Vector2(0.8f, 0.8f);
					HitBoxSize = new Vector2(0.65f, 0.65f);
					SetHealthParameters(100, 100, 100);
					ForwardMaxSpeed = 3.5f;
					SetEnemyParameters(1, 0.33f);
					BloodColor = Color.LightGreen;					
					Color = BloodColor;
					break;
				case EnemyType.Splitter3:
					Size = new Vector2(0.6f, 0.6f);
					HitBoxSize = new Vector2(0.5f, 0.5f);
					SetHealthParameters(50, 50, 50);
					ForwardMaxSpeed = 4.0f;
					SetEnemyParameters(1, 0.25f);
					BloodColor = Color.LightGreen;					
					Color = BloodColor;
					break;
				case EnemyType.RedSplitter1:
					Size = new Vector2(1.0f, 1.0f);
					HitBoxSize = new Vector2(0.8f, 0.8f);
					SetHealthParameters(150, 150, 150);
					ForwardMaxSpeed = 4.0f;
					SetEnemyParameters(2, 0.25f);
					BloodColor = Color.Crimson;					
					Color = BloodColor;
					break;
				case EnemyType.RedSplitter2:
					Size = new Vector2(0.8f, 0.8f);
					HitBoxSize = new Vector2(0.65f, 0.65f);
					SetHealthParameters(100, 100, 100);
					ForwardMaxSpeed = 3.5f;
					ForwardMaxSpeed = 4.5f;
					SetEnemyParameters(2, 0.2f);
					BloodColor = Color.Crimson;					
					Color = BloodColor;
					break;
				case EnemyType.RedSplitter3:
					Size = new Vector2(0.6f, 0.6f);
					HitBoxSize = new Vector2(0.5f, 0.5f);
					SetHealthParameters(50, 50, 50);
					ForwardMaxSpeed = 5.0f;
					SetEnemyParameters(2, 0.15f);
					BloodColor = Color.Crimson;					
					Color = BloodColor;
					break;
				case EnemyType.RedSplitter4:
					Size = new Vector2(0.4f, 0.4f);
					HitBoxSize = new Vector2(0.5f, 0.5f);
					SetHealthParameters(40, 40, 40);
					ForwardMaxSpeed = 6.0f;
					SetEnemyParameters(2, 0.1f);
					BloodColor = Color.Crimson;					
					Color = BloodColor;
					break;
			}

			SetSound(String.Empty, "SplitterDie");
		}

		public override void Spawn(Scenes.Map map, Vector2 position, Spawner spawner)
		{
			base.Spawn(map, position, spawner);

			m_random = new System.Random();
			// Rotating UnitY about Z by a uniform angle in [0, 2π) gives a unit vector pointing
			// any way. For example, an angle of π/2 turns (0,1) into (-1,0).
			m_direction = Vector2.Transform(Vector2.UnitY, Matrix.CreateRotationZ((float)(m_random.NextDouble() * (Math.PI * 2.0f))));
		}

		public override void Update(float deltaTime)
		{
			if (m_state == 0)
			{
				// Seeking a point 10 units ahead keeps the enemy moving straight until a collision
				// flips m_direction.
				SeekPoint = GlobalPosition + m_direction * 10.0f;
				SpeedGoal = 1.0f;
			}
			else if (m_state == 1)
			{
				// Drops the target once it has zero health or its owning player has exited, so
				// wandering resumes instead of attacking it.
				if (m_characterToAttack.Health == 0 || m_characterToAttack.OwnerPlayer.Exited)
				{
					m_state = 0;
					m_characterToAttack = null;
				}
				else
				{
					// A squared distance under 2.0 means closer than about 1.41 units. Any farther
					// away, the attack is abandoned and state 0 resumes.
					if ((GlobalPosition - m_characterToAttack.GlobalPosition).LengthSquared() < 2.0f)
					{
						SeekPoint = m_characterToAttack.GlobalPosition;
						TryAttack(m_characterToAttack, deltaTime);
					}
					else
					{
						m_state = 0;
						m_characterToAttack = null;
					}
				}
			}

			CalculateMove(deltaTime);

			// The walk animation follows movement speed: at half of ForwardMaxSpeed, BASE runs at
			// 60 frames per second, and at zero speed it stops.
			if (Sprite.CurrentAnimation.Name == "BASE")
				Sprite.CurrentAnimation.FramesPerSecond = (CurrentSpeed / ForwardMaxSpeed) * 120.0f;

			base.Update(deltaTime);
		}


		protected override bool CollisionHit(XNaN.Objects.Collision.CollisionResult result)
		{
			if (base.CollisionHit(result))
			{
				// Touching a character switches to the attack state, sets the speed goal to zero
				// and restarts the current animation at frame 0.
				if (result.Object is Character)
				{
					m_state = 1;
					m_characterToAttack = (Character)result.Object;
					SpeedGoal = 0.0f;
					Sprite.CurrentAnimation.CurrentFrame = 0;
				}
				else
				{
					// A SuperWeapon contact reports no hit and leaves the heading unchanged.
					if (result.Object is SuperWeapon)
						return false;

					// Any other object reflects the splitter: the heading component on each axis
					// where the hit was found is negated.
					if (result.FoundXCheck)
						m_direction.X *= -1.0f;

					if (result.FoundYCheck)
						m_direction.Y *= -1.0f;
				}
				return true;
			}

			return false;
		}

		public override void Attack(Character character)
		{
			// The attack animation plays once and BASE is queued after it, so Update's speed-based
			// frame rate applies again.
			Sprite.ChangeAnimation("ATTACK", false);
			Sprite.QueueAnimation("BASE", false);

			base.Attack(character);
		}

		public override void Died(Living byWho)
		{
			// Each splitting type places two enemies of the next smaller type at its own position
			// before the base death handling. Splitter3, RedSplitter4 and any other type place
			// nothing.
			switch (Type)
			{
				case EnemyType.Splitter1:
					Manager.Get<Managers.EnemyManager>("Enemy").Place(EnemyType.Splitter2, (Scenes.Map)Scene, GlobalPosition);
					Manager.Get<Managers.EnemyManager>("Enemy").Place(EnemyType.Splitter2, (Scenes.Map)Scene, GlobalPosition);
					break;
				case EnemyType.Splitter2:
					Manager.Get<Managers.EnemyManager>("Enemy").Place(EnemyType.Splitter3, (Scenes.Map)Scene, GlobalPosition);
					Manager.Get<Managers.EnemyManager>("Enemy").Place(EnemyType.Splitter3, (Scenes.Map)Scene, GlobalPosition);
					break;
				case EnemyType.RedSplitter1:
					Manager.Get<Managers.EnemyManager>("Enemy").Place(EnemyType.RedSplitter2, (Scenes.Map)Scene, GlobalPosition);
					Manager.Get<Managers.EnemyManager>("Enemy").Place(EnemyType.RedSplitter2, (Scenes.Map)Scene, GlobalPosition);
					break;
				case EnemyType.RedSplitter2:
					Manager.Get<Managers.EnemyManager>("Enemy").Place(EnemyType.RedSplitter3, (Scenes.Map)Scene, GlobalPosition);
					Manager.Get<Managers.EnemyManager>("Enemy").Place(EnemyType.RedSplitter3, (Scenes.Map)Scene, GlobalPosition);
					break;
				case EnemyType.RedSplitter3:
					Manager.Get<Managers.EnemyManager>("Enemy").Place(EnemyType.RedSplitter4, (Scenes.Map)Scene, GlobalPosition);
					Manager.Get<Managers.EnemyManager>("Enemy").Place(EnemyType.RedSplitter4, (Scenes.Map)Scene, GlobalPosition);
					break;
				default:
					break;
			}
			

			base.Died(byWho);
		}
	}
}
