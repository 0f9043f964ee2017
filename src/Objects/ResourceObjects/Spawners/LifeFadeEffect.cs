using SpaceSalvagerBeta.Objects.GameObjects;

namespace SpaceSalvagerBeta.Objects.ResourceObjects.Spawners
{
    /// <summary>
    /// Fades a newly spawned resource in over its life, then removes itself from the resource.
    /// </summary>
    public class LifeFadeEffect : GameObject
    {
        private float mMaxLife;
        private float mCurrentLife;

        private Resource mTarget;

        public LifeFadeEffect(float life, Resource target) : base( target.ComponentOwner )
        {
            mCurrentLife = 0f;
            mMaxLife = life;

            mTarget = target;
            // The resource starts hidden, so it is not drawn at full strength before the first
            // update.
            mTarget.RenderComponent.Fade = 0f;
        }

        protected override void Update( float delta )
        {
            mCurrentLife += delta;

            // Once life is spent the resource is fully shown and the effect detaches itself.
            if ( mCurrentLife >= mMaxLife )
            {
                mTarget.RenderComponent.Fade = 1f;
                mTarget.DetachComponent( this );
                return;
            }

            // Fade rises in a line from 0 to 1 over the life.
            mTarget.RenderComponent.Fade = mCurrentLife / mMaxLife;
        }
    }
}
