using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpaceSalvagerBeta.Managers;
using SpaceSalvagerBeta.Objects.GameObjects;

namespace SpaceSalvagerBeta.Objects.Effects.Particles
{
public class ExplosionSmokeEngine : ParticleEngine
{
    private const string TextureName = "smoke";

    //Constructors begin...

    /// <summary>
    /// Note: This particle engine is optimized for ships.
    /// </summary>
    /// <param name="owner"></param>
    /// <param name="offset"></param>
    public ExplosionSmokeEngine( float? life, DrawableObject owner, Vector2 offset )
        : base( life, owner, TextureManager.GetSprite( TextureName ), offset )
    {
    }

    /// <summary>
    /// Note: This particle engine is optimized for ships.
    /// </summary>
    /// <param name="owner"></param>
    /// <param name="offset"></param>
    public ExplosionSmokeEngine( float? life, DrawableObject owner, Vector2 offset, float scaleMod )
        : base( life, owner, TextureManager.GetSprite( TextureName ), offset, scaleMod )
    {
    }

    /// <summary>
    /// Note: This particle engine is optimized for ships.
    /// </summary>
    /// <param name="owner"></param>
    /// <param name="offset"></param>
    public ExplosionSmokeEngine( float? life, DrawableObject owner, Vector2 offset, Color colour )
        : base( life, owner, TextureManager.GetSprite( TextureName ), offset, colour )
    {
    }

    /// <summary>
    /// Note: This particle engine is optimized for ships.
    /// </summary>
    /// <param name="owner"></param>
    /// <param name="offset"></param>
    public ExplosionSmokeEngine( float? life, DrawableObject owner, Vector2 offset, float scaleMod, Color colour )
        : base( life, owner, TextureManager.GetSprite( TextureName ), offset, scaleMod, colour )
    {
    }

    //Constructors end...

    protected override void Initialise()
    {
        // Smoke sprite has one sprite
        Rectangle source = Rectangle.Empty;
        // The same rectangle is passed for both out parameters, so it ends up holding whichever
        // value the call writes last.
        TextureManager.GetSpriteData(TextureName, out source, out source );
        // The source rectangle must be set before base.Initialise, which may read it.
        this.SourceRectangle = source;

        base.Initialise();

        // The ranges below are set after base.Initialise so they replace any defaults it sets.
        this.MinVelocity = 20f;
        this.MaxVelocity = 200f;
        // Negative acceleration slows each puff down. The min is -10 and the max is -50, so the
        // two bounds are in reverse order.
        this.MinAcceleration = -10f;
        this.MaxAcceleration = -50f;
        this.MinLife = 1f;
        // Smoke lives 1 to 2 seconds, longer than the 0.5 to 1 seconds of the explosion, so it is
        // still visible after the flash has gone.
        this.MaxLife = 2f;
        this.MinScale = 1f;
        this.MaxScale = 2f;
        // Each particle turns by up to a quarter turn either way.
        this.MinRotator = -MathHelper.PiOver4;
        this.MaxRotator = MathHelper.PiOver4;

        // Alpha blending lets the smoke darken what lies behind it, unlike the additive flash.
        this.BlendMode = BlendState.AlphaBlend;
    }
}
}
