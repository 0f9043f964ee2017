/*
 * A state machine on top of AIController, where each state maps to a delegate and a tick interval.
 * Initialise creates the map, and subclasses register states with AddStateEvent. On each Update,
 * the current state's interval is copied to TickMax and its delegate runs. Every state that gets
 * entered must be registered first, because lookups of a missing state throw KeyNotFoundException.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace SpaceSalvagerBeta.Objects.GameObjects.Controllers
{
    public abstract class AIController_FSM<State_Enum> : AIController
    {
        protected delegate void StateEvent(float delta);

        private Dictionary<State_Enum, Tuple<StateEvent, float>> mStateEvents;

        private State_Enum mState;
        public State_Enum State
        {
            get { return mState; }
            protected set
            {
                mState = value;
                // Setting a state that has no registered event throws here.
                TickMax = mStateEvents[value].Item2;
            }
        }
        public AIController_FSM(Pawn target, int level, State_Enum state, Type[] trackable_types) : base(target, level, trackable_types)
        {
            // Assigned to the field and not the State property, so no dictionary lookup happens in
            // the constructor.
            mState = state;
        }

        protected override void Initialise()
        {
            base.Initialise();

            mStateEvents = new Dictionary<State_Enum, Tuple<StateEvent, float>>();
        }

        protected override void Update(float delta)
        {
            base.Update(delta);

            TickMax = mStateEvents[mState].Item2;
            mStateEvents[mState].Item1(delta);
        }

        protected void AddStateEvent(State_Enum state, StateEvent method, float time)
        {
            if (mStateEvents.ContainsKey(state))
            {
                // Registering a state again combines the delegates so both run, and averages the
                // time with the earlier value. For example, 1.0 then 0.5 gives 0.75, and another
                // 0.5 gives 0.625, so earlier times carry less weight than in a true mean.
                mStateEvents[state] = new Tuple<StateEvent, float>
                (
                    mStateEvents[state].Item1 + method,
                    (mStateEvents[state].Item2 + time) * 0.5f
                );
            }
            else
            {
                mStateEvents.Add(state, new Tuple<StateEvent, float>(method, time));
            }
        }

    }
}
