/*
 * Steers a living object toward SeekPoint with accelerated turning and speed, then resolves
 * collisions and moves it. Each CalculateMove call compares the facing's Right vector with the
 * direction to the target to pick the turn direction and whether to move forward. It then rebuilds
 * Velocity from Rotation and CurrentSpeed and asks Manager.Collision for hits. Blocking hits zero
 * velocity axes and snap the object against the other hit box. LongCollisions counts long snaps
 * and is forced to 100 when the object is off the tile map; Enemy kills itself when it passes 30.
 */
using System;
using XNaN;
using XNaN.Objects;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using XNaN.Objects.Collision;
using BrutalQuest.Objects.Enemies;

namespace BrutalQuest.Objects
{
    public abstract class MovingObject : Living
    {
        float m_forwardAcceleration;
        float m_forwardDeacceleration;
        /// <summary>
        /// Top forward speed; the actual target speed is ForwardMaxSpeed * SpeedGoal.
        /// </summary>
        public float ForwardMaxSpeed;

        float m_turnAcceleration;
        float m_turnDeacceleration;
        float m_turnMaxSpeed;

        /// <summary>
        /// When the absolute dot of Right against the target direction exceeds this, the object
        /// turns without moving forward.
        /// </summary>
        float m_moveForwardTurnLimit;

        /// <summary>
        /// Target point in global coordinates, compared against GlobalPosition.
        /// </summary>
        public Vector2 SeekPoint = Vector2.Zero;
        public Vector2 Velocity = Vector2.Zero;

        public float TurnVelocity = 0;
        public float CurrentSpeed = 0;
        /// <summary>
        /// Fraction of ForwardMaxSpeed to approach; 0.5 with a max of 4 aims at speed 2.
        /// </summary>
        public float SpeedGoal = 0;

        /// <summary>
        /// Consecutive both-axis collisions whose snap was longer than half of Size.X; set to 100
        /// when the object is off the tile map.
        /// </summary>
        public int LongCollisions = 0;

        private float m_outCheckTimer;

        /// <summary>
        /// When false, CalculateMove returns at once: no turning, movement, collision or off-map
        /// check.
        /// </summary>
        public bool Enabled = true;

        public MovingObject(int health, float forwardAcceleration, float forwardDeacceleration, float forwardMaxSpeed, float turnAcceleration, float turnDeacceleration, float turnMaxSpeed, float moveForwardTurnLimit)
            : base(health)
        {
            m_forwardAcceleration = forwardAcceleration;
            m_forwardDeacceleration = forwardDeacceleration;
            ForwardMaxSpeed = forwardMaxSpeed;
            m_turnAcceleration = turnAcceleration;
            m_turnDeacceleration = turnDeacceleration;
            m_turnMaxSpeed = turnMaxSpeed;
            m_moveForwardTurnLimit = moveForwardTurnLimit;
        }

        public MovingObject()    
            :base()
        {

        }

        public void ResetMovement()
        {
            Velocity = Vector2.Zero;
            CurrentSpeed = 0;
            TurnVelocity = 0;
        }

        public void SetMovingParameters(float forwardAcceleration, float forwardDeacceleration, float forwardMaxSpeed, float turnAcceleration, float turnDeacceleration, float turnMaxSpeed, float moveForwardTurnLimit)
        {
            m_forwardAcceleration = forwardAcceleration;
            m_forwardDeacceleration = forwardDeacceleration;
            ForwardMaxSpeed = forwardMaxSpeed;
            m_turnAcceleration = turnAcceleration;
            m_turnDeacceleration = turnDeacceleration;
            m_turnMaxSpeed = turnMaxSpeed;
            m_moveForwardTurnLimit = moveForwardTurnLimit;
        }
        
        /// <summary>
        /// Returns true when a hit should block movement; CalculateMove calls it for hits on
        /// non-tiles, and for Enemy also on tiles.
        /// </summary>
        protected abstract bool CollisionHit(CollisionResult result);

        protected void CalculateMove(float deltaTime)
        {
            if (!Enabled)
                return;

            Vector2 newDir = (SeekPoint - GlobalPosition);
            Vector2 normalizedDir = newDir;
            // Squared length, so the 0.001 threshold is a distance of about 0.03 units; closer
            // targets count as reached.
            float length = newDir.LengthSquared();
            bool moveForward = true;
            if (length > 0.001f)
            {
                moveForward = true;

                normalizedDir.Normalize();

                // The dot with Right is 0 when the target is straight ahead or behind and ±1 when
                // it is fully to one side.
                Vector2 lookDir = new Vector2(LocalMatrix.Right.X, LocalMatrix.Right.Y);

                float dot = 0;

                Vector2.Dot(ref lookDir, ref normalizedDir, out dot);

                if(Math.Abs(dot) < 0.9f)
                {
                    Vector2 negNormDir = -normalizedDir;

                    // A target along the negated Down vector (squared difference below 0.01, so
                    // within 0.1) forces dot to 0.99. The object then turns hard instead of
                    // treating the near-zero dot as aligned, and stops moving forward if 0.99
                    // exceeds m_moveForwardTurnLimit.
                    if ((negNormDir - new Vector2(LocalMatrix.Down.X, LocalMatrix.Down.Y)).LengthSquared() < 0.01f)
                    {
                        dot = 0.99f;
                    }
                }
                
                if (Math.Abs(dot) > m_moveForwardTurnLimit)
                {
                    moveForward = false;
                }

                // Outside ±0.1 the turn accelerates toward the target side, clamped to
                // m_turnMaxSpeed; with acceleration 4 and deltaTime 0.5 that is +2 per call.
                // Inside the band it decelerates to zero, and a dot of exactly 0 or ±0.1 leaves
                // TurnVelocity unchanged.
                if (dot > 0.1f)
                {
                    TurnVelocity += m_turnAcceleration * deltaTime;
                    if (TurnVelocity > m_turnMaxSpeed)
                        TurnVelocity = m_turnMaxSpeed;
                }
                else if (dot < -0.1f)
                {
                    TurnVelocity -= m_turnAcceleration * deltaTime;
                    if (TurnVelocity < -m_turnMaxSpeed)
                        TurnVelocity = -m_turnMaxSpeed;
                }
                else if (dot < 0.1f && dot > 0)
                {
                    TurnVelocity -= m_turnDeacceleration * deltaTime;
                    if (TurnVelocity < 0)
                        TurnVelocity = 0;
                }
                else if (dot > -0.1f && dot < 0)
                {
                    TurnVelocity += m_turnDeacceleration * deltaTime;
                    if (TurnVelocity > 0)
                        TurnVelocity = 0;
                }
            }
            else
            {
                // At the target, any turn decays to zero and forward movement stops.
                if (TurnVelocity > 0)
                {
                    TurnVelocity -= m_turnDeacceleration * deltaTime;
                    if (TurnVelocity < 0)
                        TurnVelocity = 0;
                }
                if (TurnVelocity < 0)
                {
                    TurnVelocity += m_turnDeacceleration * deltaTime;
                    if (TurnVelocity > 0)
                        TurnVelocity = 0;
                }

                moveForward = false;
            }

            Rotation += TurnVelocity * deltaTime;

            // Velocity is rebuilt every call as a unit vector along the rotated -Y axis, so
            // earlier velocity and collision zeroing do not carry over.
            Velocity = Vector2.Transform(-Vector2.UnitY, Matrix.CreateRotationZ(Rotation));

            if (moveForward)
            {
                // Speed approaches the goal from either side without overshooting. With a goal of
                // 2, acceleration 3 and deltaTime 0.5, it goes 0, 1.5, then 2 after clamping.
                if (CurrentSpeed < ForwardMaxSpeed * SpeedGoal)
                {
                    CurrentSpeed += m_forwardAcceleration * deltaTime;

                    if (CurrentSpeed > ForwardMaxSpeed * SpeedGoal)
                        CurrentSpeed = ForwardMaxSpeed * SpeedGoal;
                }
                else if(CurrentSpeed > ForwardMaxSpeed * SpeedGoal)               
                {
                    CurrentSpeed -= m_forwardDeacceleration * deltaTime;

                    if (CurrentSpeed < ForwardMaxSpeed * SpeedGoal)
                        CurrentSpeed = ForwardMaxSpeed * SpeedGoal;
                }
            }
            else
            {
                if (CurrentSpeed > 0)
                {
                    CurrentSpeed -= m_forwardDeacceleration * deltaTime;

                    if (CurrentSpeed < 0)
                        CurrentSpeed = 0;
                }
            }

            Velocity *= CurrentSpeed;

            CollisionResult result = null;

            bool canCollide = true;

            // The check uses this frame's displacement. Enemies ask CollisionHit for every hit,
            // while other objects block on tiles without asking.
            if ((result = Manager.Collision.Check(this, Velocity * deltaTime, 3)) != null)
            {
                if (this is BrutalQuest.Objects.Enemies.Enemy)
                    canCollide = CollisionHit(result);
                else if (!(result.Object is XNaN.Objects.Tile))
                    canCollide = CollisionHit(result);
                
                if (canCollide)
                {
                    Vector2 prevPosition = Position;

                    // The blocked axis is zeroed and the object is placed so the two hit boxes
                    // touch, with their offsets taken into account. Other at x=5, both widths 1,
                    // no offsets, approaching from the left: x becomes 4. Characters keep their
                    // position against enemies but still lose that velocity axis.
                    if (result.FoundXCheck)
                    {
                        Velocity.X = 0;
                        if (!(this is BrutalQuest.Objects.Character) || (!(result.xObject is BrutalQuest.Objects.Enemies.Enemy)))
                        {
                            if (Position.X < result.xPosition.X)
                                Position = new Vector2(result.xPosition.X - (result.xHitBox.Size.X / 2.0f + HitBox.Size.X / 2.0f) + result.xHitBox.Offset.X - HitBox.Offset.X, Position.Y);
                            else
                                Position = new Vector2(result.xPosition.X + (result.xHitBox.Size.X / 2.0f + HitBox.Size.X / 2.0f) + result.xHitBox.Offset.X - HitBox.Offset.X, Position.Y);
                        }
                    }

                    if (result.FoundYCheck)
                    {
                        Velocity.Y = 0;

                        if (!(this is BrutalQuest.Objects.Character) || (!(result.yObject is BrutalQuest.Objects.Enemies.Enemy)))
                        {
                            if (Position.Y < result.yPosition.Y)
                                Position = new Vector2(Position.X, result.yPosition.Y - (result.yHitBox.Size.Y / 2.0f + HitBox.Size.Y / 2.0f) + (result.yHitBox.Offset.Y - HitBox.Offset.Y));
                            else
                                Position = new Vector2(Position.X, result.yPosition.Y + (result.yHitBox.Size.Y / 2.0f + HitBox.Size.Y / 2.0f) + (result.yHitBox.Offset.Y - HitBox.Offset.Y));
                        }
                    }
               
                    // Only snaps on both axes count, and a short snap resets the count, so
                    // LongCollisions measures consecutive long corrections.
                    if (result.FoundXCheck && result.FoundYCheck)
                    {
                        float moveLength = (Position - prevPosition).Length();

                        if (moveLength > Size.X * 0.5f)
                            LongCollisions++;
                        else
                            LongCollisions = 0;
                    }
                }
            }

            m_outCheckTimer += deltaTime;
            if (m_outCheckTimer > 2)
            {
                m_outCheckTimer = 0;

                // Every 2 seconds the active scene, taken to be a Map, is asked for a tile under
                // the object. None marks it as stuck through LongCollisions = 100.
                if (((BrutalQuest.Scenes.Map)(XNaN.Manager.Scene.ActiveScene)).TileMap.Get(GlobalPosition) == null)
                {
                    LongCollisions = 100;
                }
            }

            // The move uses the velocity after collision zeroing and is applied after any position
            // snap.
            Translate(Velocity * deltaTime);
        }
    }
}
