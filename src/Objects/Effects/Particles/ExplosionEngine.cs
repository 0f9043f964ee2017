using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpaceSalvagerBeta.Managers;
using SpaceSalvagerBeta.Objects.GameObjects;

namespace SpaceSalvagerBeta.Objects.Effects.Particles
{
public class ExplosionEngine : ParticleEngine
{
    private const string TextureName = "explosion";

    //Constructors begin...

    /// <summary>
    /// Note: This particle engine is optimized for ships.
    /// </summary>
    /// <param name="owner"></param>
    /// <param name="offset"></param>
    public ExplosionEngine( float? life, DrawableObject owner, Vector2 offset )
        : base( life, owner, TextureManager.GetSprite( TextureName ), offset )
    { }

    /// <summary>
    /// Note: This particle engine is optimized for ships.
    /// </summary>
    /// <param name="owner"></param>
    /// <param name="offset"></param>
    public ExplosionEngine( float? life, DrawableObject owner, Vector2 offset, float scaleMod )
        : base( life, owner, TextureManager.GetSprite( TextureName ), offset, scaleMod )
    { }

    /// <summary>
    /// Note: This particle engine is optimized for ships.
    /// </summary>
    /// <param name="owner"></param>
    /// <param name="offset"></param>
    public ExplosionEngine( float? life, DrawableObject owner, Vector2 offset, Color colour )
        : base( life, owner, TextureManager.GetSprite( TextureName ), offset, colour )
    { }

    /// <summary>
    /// Note: This particle engine is optimized for ships.
    /// </summary>
    /// <param name="owner"></param>
    /// <param name="offset"></param>
    public ExplosionEngine( float? life, DrawableObject owner, Vector2 offset, float scaleMod, Color colour )
        : base( life, owner, TextureManager.GetSprite( TextureName ), offset, scaleMod, colour )
    { }

    /// <summary>
    /// Alternate texture constructor
    /// </summary>
    /// <param name="owner"></param>
    /// <param name="offset"></param>
    /// <param name="texture"></param>
    public ExplosionEngine( float? life, DrawableObject owner, Vector2 offset, Texture2D texture )
        : base( life, owner, texture, offset )
    { }

    /// <summary>
    /// Alternate texture constructor
    /// </summary>
    /// <param name="owner"></param>
    /// <param name="offset"></param>
    /// <param name="texture"></param>
    public ExplosionEngine( float? life, DrawableObject owner, Vector2 offset, float scaleMod, Texture2D texture )
        : base( life, owner, texture, offset, scaleMod )
    { }

    /// <summary>
    /// Alternate texture constructor
    /// </summary>
    /// <param name="owner"></param>
    /// <param name="offset"></param>
    /// <param name="texture"></param>
    public ExplosionEngine( float? life, DrawableObject owner, Vector2 offset, Color colour, Texture2D texture )
        : base( life, owner, texture, offset, colour )
    { }

    /// <summary>
    /// Alternate texture constructor
    /// </summary>
    /// <param name="owner"></param>
    /// <param name="offset"></param>
    /// <param name="texture"></param>
    public ExplosionEngine( float? life, DrawableObject owner, Vector2 offset, float scaleMod, Color colour, Texture2D texture )
        : base( life, owner, texture, offset, scaleMod, colour )
    { }

    //Constructors end...

    protected override void Initialise()
    {
        // The sprite data is looked up by the "explosion" name even when a different texture was
        // passed to the constructor.
        Rectangle source = Rectangle.Empty;
        // Both out parameters are the same variable, so the last value written is the one that
        // stays.
        TextureManager.GetSpriteData( TextureName, out source, out source );
        // The source rectangle is set before base.Initialise, which may read it.
        SourceRectangle = source;

        base.Initialise();

        // These values are set after base.Initialise so they replace its defaults.
        MinVelocity = 40f;
        MaxVelocity = 500f;
        // With zero acceleration, particles keep their starting speed of 40 to 500 for their whole
        // life.
        MinAcceleration = 0f;
        MaxAcceleration = 0f;
        // The flash lasts only 0.5 to 1 seconds, shorter than the smoke that goes with it.
        MinLife = 0.5f;
        MaxLife = 1f;
        // Scale runs from 0.3 to 1, on top of any scale modifier given to the constructor.
        MinScale = 0.3f;
        MaxScale = 1f;
        MinRotator = -MathHelper.PiOver4;
        MaxRotator = MathHelper.PiOver4;

        // Additive blending makes overlapping particles brighten toward white, which suits a flash
        // but would wash out on a light background.
        BlendMode = BlendState.Additive;
    }
}
}
