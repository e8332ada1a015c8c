using UnityEngine;

namespace TormeTec
{
    public abstract class State<TElement>   //state machine targeted towards scripts attached to games objects rather than a scene wide state machine
    {
        protected TElement owner;
        /// <summary>
        /// True from OnStateExit until the next OnStateEnter. Overrides must call base to keep
        /// this.
        /// </summary>
        protected bool exiting;
        
        public abstract void Tick();        // equivalent to LateUpdate
        public abstract void FixedTick();   // equivalent to FixedUpdate
        
        public State(TElement owner)
        {
            this.owner = owner;
        }

        public virtual void OnStateEnter()
        {
            exiting = false;
        }

        public virtual void OnStateExit()
        {
            exiting = true;
        }
    }

    /// <summary>
    /// Empty skeleton showing which members a concrete state overrides.
    /// </summary>
    public class TemplateState : State<object>
    {
        public TemplateState(object owner) : base(owner)
        {
        }

        public override void OnStateEnter()
        {
            base.OnStateEnter();
        }

        public override void OnStateExit()
        {
            base.OnStateExit();
        }

        public override void Tick()
        {
        }

        public override void FixedTick()
        {
        }
    }
}
