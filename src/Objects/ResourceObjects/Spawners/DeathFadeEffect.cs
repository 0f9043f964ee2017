/*
 * Fades a resource out over a set lifetime and then destroys it. Each update adds the frame delta
 * to the elapsed life and sets the target's fade to one minus the elapsed fraction. The target's
 * collision and shadows are switched off before the halfway point. Once the full lifetime has
 * passed, the target is destroyed.
 */
using SpaceSalvagerBeta.Objects.GameObjects;
using SpaceSalvagerBeta.Objects.ResourceObjects;
using SpaceSalvagerBeta.Components;
using SpaceSalvagerBeta.Utilities;
using Microsoft.Xna.Framework;

namespace SpaceSalvagerBeta.Objects.ResourceObjects.Spawners
{
    public class DeathFadeEffect : GameObject
    {
        private float mMaxLife;
        private float mCurrentLife;

        private Resource mTarget;

        public DeathFadeEffect(float life, Resource target) : base( target.ComponentOwner )
        {
            mCurrentLife = 0f;
            mMaxLife = life;

            mTarget = target;
        }

        protected override void Update( float delta )
        {
            mCurrentLife += delta;

            // With life 2 and 0.5 elapsed, the ratio below is 0.25, so fade is 0.75. Once 2 or
            // more has elapsed, the target is destroyed instead of updated.
            if ( mCurrentLife >= mMaxLife )
            {
                mTarget.Destroy(); 
                return;
            }

            float ratio = mCurrentLife / mMaxLife;

            // The null check makes this block run only once. The first update before the halfway
            // point removes collision and shadows.
            if ( ratio < .5f && mTarget.CollisionComponent != null )
            {
                mTarget.CollisionComponent = null;
                mTarget.RenderShadows = false; 
            }

            mTarget.RenderComponent.Fade =  1 - ratio; 
        }
    }
}
