/*
 * Runs a fuzzy state machine for an AI controller: on each update every registered state's
 * activation is computed, and the state with the highest value runs. Initialise creates the table,
 * so subclasses register states with AddStateEvent after calling base.Initialise.
 */
using System;
using System.Collections.Generic;

namespace SpaceSalvagerBeta.Objects.GameObjects.Controllers
{
    public abstract class AIController_FuSM<State_Enum> : AIController
    {
        protected delegate float ActivationCalculator(float delta);
        protected delegate void StateEvent(float delta);

        private Dictionary<State_Enum, Tuple<StateEvent, ActivationCalculator>> mStates;

        public AIController_FuSM(Pawn target, int level, Type[] trackable_types) :
            base(target, level, trackable_types)
        {
           
        }

        protected override void Initialise()
        {
            base.Initialise();

            mStates = new Dictionary<State_Enum, Tuple<StateEvent, ActivationCalculator>>();
        }

        protected override void Update(float delta)
        {
            base.Update(delta);

            float current_max = float.MinValue;
            StateEvent event_ = null;

            foreach (Tuple<StateEvent, ActivationCalculator> states in mStates.Values)
            {
                float activation_value = states.Item2(delta);

                // Ties don't pick one state: every state scoring the current maximum is chained
                // into a single multicast call.
                if (activation_value > current_max)
                {
                    event_ = states.Item1;
                    current_max = activation_value;
                }
                else if (activation_value == current_max)
                    event_ += states.Item1;
            }

            // Null when no state is registered or no activation beats float.MinValue, so at least
            // one state must exist.
            event_(delta);
        }

        protected void AddStateEvent(State_Enum state, StateEvent method, ActivationCalculator calculator)
        {
            // Registering a state again chains both delegates. A multicast calculator returns only
            // its last delegate's value, so the newest calculator decides that state's activation.
            if (mStates.ContainsKey(state))
            mStates[state] =
                new Tuple<StateEvent, ActivationCalculator>(
                   mStates[state].Item1 + method, 
                   mStates[state].Item2 + calculator);
            else
                mStates.Add(state, new Tuple<StateEvent, ActivationCalculator>(method, calculator));
        }
    }
}
