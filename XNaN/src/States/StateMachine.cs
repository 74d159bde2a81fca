using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;

namespace XNaN.States
{
    /// <summary>
    /// Inherit from this class to add logic and extended classes to a state machine. New state machines can be created
    /// based on a copy of another.
    /// </summary>
    /// <typeparam name="T">The type of owner that this state machine will be associated with.</typeparam>
    public class StateMachine<T>
    {
        /// <summary>
        /// A pointer to the current state.
        /// </summary>
        State<T> m_currentState;

        /// <summary>
        /// The list of global states.
        /// </summary>
        List<State<T>> m_globalStates = new List<State<T>>();

        /// <summary>
        /// A reference to the owner of this state machine.
        /// </summary>
        T m_owner;

        public bool Enabled
        {
            get
            {
                return m_enabled;
            }
            set
            {
                m_enabled = value;
            }
        }
        /// <summary>
        /// Indentifies if the state machine is enabled.
        /// </summary>
        bool m_enabled = true;

        /// <summary>
        /// Constructs a new state machine.
        /// </summary>
        /// <param name="owner">The owner that the state machine will be updating.</param>
        public StateMachine(T owner)
        {
            m_owner = owner;
        }

        /// <summary>
        /// Identifies the owner of this state machine.
        /// </summary>
        public T Owner
        {
            get
            {
                return m_owner;
            }
            set
            {
                m_owner = value;
            }
        }

        /// <summary>
        /// Identifies the current state of this state machine.
        /// </summary>
        public State<T> CurrentState
        {
            get
            {
                return m_currentState;
            }
            set
            {
                m_currentState = value;
            }
        }

        /// <summary>
        /// Constructs a new state machine based on an existing state machine
        /// </summary>
        /// <param name="toCopy">The state machine to copy</param>
        /// <param name="owner">The owner that the state machine will be updating</param>
        public StateMachine(StateMachine<T> toCopy, T owner)
        {
            // Only global states are taken over, and Enter is not called for them. The current
            // state stays null until ChangeState. States with ToCopy set are cloned; the others
            // are shared instances, used by both machines.
            m_owner = owner;
            foreach (State<T> state in toCopy.m_globalStates)
            {
                if (state.ToCopy)
                {
                    m_globalStates.Add(state.Copy());
                }
                else
                {
                    m_globalStates.Add(state);
                }
            }
        }

        /// <summary>
        /// Adds a global state to the state machine.
        /// </summary>
        /// <param name="globalState"></param>
        public void AddGlobalState(State<T> globalState)
        {
            // Enter runs after the state is in the list, with this machine's owner.
            m_globalStates.Add(globalState);
            globalState.Enter(m_owner);
        }

        /// <summary>
        /// Removes all global states from the state machine.
        /// </summary>
        public void RemoveAllGlobalStates()
        {
            // Every global state gets Exit before the list is emptied.
            foreach (State<T> state in m_globalStates)
            {
                state.Exit(m_owner);
            }
            m_globalStates.Clear();
        }

        /// <summary>
        /// Removes a global state from the state machine
        /// </summary>
        /// <param name="globalState"></param>
        public void RemoveGlobalState(State<T> globalState)
        {
            // Exit runs even when the state was not in the list.
            m_globalStates.Remove(globalState);
            globalState.Exit(m_owner);
        }

        /// <summary>
        /// Changes the current state of the state machine to another. The exit method of the previous state and the
        /// enter method of the new state is run at the state change.
        /// </summary>
        /// <param name="newState">The state to change to.</param>
        public void ChangeState(State<T> newState)
        {
            // A null newState is allowed and just leaves the machine with no current state.
            // Passing the current state again runs its Exit and then its Enter.
            if (m_currentState != null)
            {
                m_currentState.Exit(m_owner);
            }
                m_currentState = newState;

            if (m_currentState != null)
            {
                m_currentState.Enter(m_owner);
            }
        }

        /// <summary>
        /// Updates the current state.
        /// </summary>
        /// <param name="deltaTime">The time passed in seconds.</param>
        public void Update(float deltaTime)
        {
            // When disabled, nothing updates and pending removals wait. Draw does not check
            // Enabled.
            if (!m_enabled)
            {
                return;
            }
            //update the current state if previously defined.
            if (m_currentState != null)
            {
                m_currentState.Update(m_owner, deltaTime);
            }

            //create an empty list to pass
            List<State<T>> toBeRemoved = new List<State<T>>();
            //update all global states after updating the current state.
            foreach (State<T> state in m_globalStates)
            {
                state.Update(m_owner, deltaTime);

                if(state.Remove)
                {
                    toBeRemoved.Add(state);
                    // The flag is reset so that adding the same state again does not remove it on
                    // the next update.
                    state.Remove = false;
                }
            }

            foreach(State<T> state in toBeRemoved)
            {
                m_globalStates.Remove(state);
                // Exit runs only after every global state has updated this frame.
                state.Exit(m_owner);
            }
            toBeRemoved.Clear();
        }

        /// <summary>
        /// Runs the draw method (if intended to be used) of all states.
        /// </summary>
        public void Draw()
        {
            // The current state draws first, then the global states in the order they were added.
            if (m_currentState != null)
            {
                m_currentState.Draw(m_owner);
            }
            foreach (State<T> state in m_globalStates)
            {
                state.Draw(m_owner);
            }
        }
    }
}
