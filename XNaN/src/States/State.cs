using System;
using Microsoft.Xna.Framework;

namespace XNaN.States
{
    /// <summary>
    /// Inherit from this class to create a new state for a state machine to switch between.
    /// </summary>
    /// <typeparam name="T">The type of object that the state is associated with.</typeparam>
    public abstract class State<T>
    {
        /// <summary>
        /// Determines if the state is copied when its state machine is copied.
        /// </summary>
        public bool ToCopy = false;

        /// <summary>
        /// Flags if the state should be removed from the state machine.
        /// </summary>
        public bool Remove = false;

        /// <summary>
        /// Called when state is entered.
        /// </summary>
        /// <param name="caller"></param>
        public abstract void Enter(T caller);

        /// <summary>
        /// Called each frame the state is activated.
        /// </summary>
        /// <param name="caller"></param>
        /// <param name="deltaTime">Time in seconds since the last update.</param>
        public abstract void Update(T caller, float deltaTime);

        /// <summary>
        /// Called when state is exited.
        /// </summary>
        /// <param name="caller"></param>
        public abstract void Exit(T caller);

        /// <summary>
        /// Both flags start false, so a new state is neither copied with its machine nor marked for
        /// removal until a subclass or caller sets them.
        /// </summary>
        public State()
        {
        }

        /// <summary>
        /// Optional method for creating a copy of the state (used for repeatable state machines).
        /// </summary>
        /// <returns>State</returns>
        public virtual State<T> Copy()
        {
            // The base returns null, so any state with ToCopy set must override Copy to hand back
            // a real instance; otherwise its copy is null.
            return null;
        }

        /// <summary>
        /// Default draw method.
        /// </summary>
        /// <param name="caller"></param>
        public virtual void Draw(T caller)
        {
        }
    }
}
