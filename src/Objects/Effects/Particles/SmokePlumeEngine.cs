/*
 * Configures the generic particle engine as a rising smoke plume drawn with the "smoke" sprite.
 * Each constructor forwards to the matching base constructor with that sprite, and Initialise
 * applies base defaults before overriding speed, life, scale and spin ranges. Direction comes from
 * an override that aims particles roughly straight up.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpaceSalvagerBeta.Managers;
using SpaceSalvagerBeta.Objects.GameObjects;
using SpaceSalvagerBeta.Utilities;

namespace SpaceSalvagerBeta.Objects.Effects.Particles
{
    public class SmokePlumeEngine : ParticleEngine
    {
        #region Declarations
        private const string TextureName = "smoke";
        #endregion

        #region Constructors
        public SmokePlumeEngine(float? life, DrawableObject owner, Vector2 offset)
            : base(life, owner, TextureManager.GetSprite(TextureName), offset)
        { }
        public SmokePlumeEngine(float? life, DrawableObject owner, Vector2 offset, float scaleMod)
            : base(life, owner, TextureManager.GetSprite(TextureName), offset, scaleMod)
        { }
        public SmokePlumeEngine(float? life, DrawableObject owner, Vector2 offset, Color colour)
            : base(life, owner, TextureManager.GetSprite(TextureName), offset, colour)
        { }
        public SmokePlumeEngine(float? life, DrawableObject owner, Vector2 offset, float scaleMod, Color colour)
            : base(life, owner, TextureManager.GetSprite(TextureName), offset, scaleMod, colour)
        { }

        protected override void Initialise()
        {
            base.Initialise();

            Rectangle source = Rectangle.Empty;
            // Both out arguments alias one variable, so source keeps whichever value the method
            // writes last.
            TextureManager.GetSpriteData(TextureName, out source, out source);
            this.SourceRectangle = source;

            MinVelocity = 20f;
            MaxVelocity = 100f;

            MinAcceleration = 0f;
            MaxAcceleration = 0f;

            // Lives of 5 to 7 seconds give GetParticleFrequency an average of 6 seconds.
            MinLife = 5f;
            MaxLife = 7f;

            MinScale = 0.5f;
            MaxScale = 1f;

            // Particles spin at up to π/8 radians per second either way.
            MinRotator = (float)-Math.PI * 0.125f;
            MaxRotator = (float)Math.PI * 0.125f;

            BlendMode = BlendState.AlphaBlend;

            return;
        }
        #endregion

        /// <summary>
        /// Picks an angle from 80 to 100 degrees and negates Y because screen Y grows downward, so
        /// 90 degrees gives (0, -1), straight up.
        /// </summary>
        protected override Vector2 RandomVector2()
        {
            float angle = RandomBetween(80f, 100f);
            angle = MathHelper.ToRadians(angle);
            return new Vector2((float)Math.Cos(angle), -(float)Math.Sin(angle));
        }
    }
}
