/*
 * Builds the character sheet menu: a column of labelled rows for pilot grade, attributes and
 * talents, each with an optional progress bar and info text. These are laid out as child
 * components and then centred vertically. RefreshUI discards every child and rebuilds the whole
 * layout from the player's current data, so it runs at construction and again after each spent
 * point. When the player has spare points, a selectable "+5% Increase" entry appears beside each
 * attribute still below its maximum, and activating one spends a point on that attribute. Escape
 * or the B button closes the menu.
 */
#region References

using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using SpaceSalvagerBeta.Managers;
using SpaceSalvagerBeta.Objects.GameObjects;
using SpaceSalvagerBeta.Objects.Menus.Menu_Classes;
using SpaceSalvagerBeta.Objects.Menus.Menu_Items;
using static SpaceSalvagerBeta.Objects.RenderObjects.Text;
using SpaceSalvagerBeta.Objects.Ships.Modules.Weapons;
using SpaceSalvagerBeta.Utilities;
using ButtonState = Microsoft.Xna.Framework.Input.ButtonState;
using GameObject = SpaceSalvagerBeta.Objects.GameObjects.GameObject;
using SpriteFont = Microsoft.Xna.Framework.Graphics.SpriteFont;
using Viewport = Microsoft.Xna.Framework.Graphics.Viewport;

#endregion

namespace SpaceSalvagerBeta.Objects.Menus.PlayerMenu.Specifics
{
  public class Character_Sheet : ButtonMenu
  {
    public Character_Sheet( Vector2 position, RootMenu owner )
      : base( GetBounds( new Vector2( position.X + FontManager.GetFont( "Arial_Standard" ).Big.MeasureString( "A" ).X, position.Y ) ), owner )
    {
      RefreshUI();
    }

    protected override void Initialise()
    {
      base.Initialise();

      AddEvent( Buttons.B, Keys.Escape, null, () =>
      {
        Destroy();
      });
    }

    protected override void ActivateButton( DrawableObject button )
    {
      base.ActivateButton( button );
      if ( ComponentOwner.Player.Player.GetAttribute( "Spare" ) > 0 )
      {
        // The focus Y value is used as the index into mAttributes, the same order in which the
        // increase entries are built.
        ComponentOwner.Player.Player.IncreaseAttribute( mAttributes[GetFocus().Y] );
        RefreshUI();
      }
    }

    /// <summary>
    /// Spans from the given position to the right and bottom edges of the default viewport's
    /// title-safe area, so width and height shrink as the position moves right or down.
    /// </summary>
    private static Rectangle GetBounds( Vector2 position )
    {
      var r = Configuration.DefaultViewport.TitleSafeArea;
      r.X = (int)Math.Round( position.X );
      r.Y = (int)Math.Round( position.Y );
      r.Width = Configuration.DefaultViewport.TitleSafeArea.Right - r.Left;
      r.Height = Configuration.DefaultViewport.TitleSafeArea.Bottom - r.Top;
      return r;
    }

    /// <summary>
    /// Scans every attached TextObject rather than the passed array and returns the union of their
    /// bounding boxes as min and max corners. With no text objects the corners keep their extreme
    /// starting values.
    /// </summary>
    private void GetHighestValue( DrawableObject[] objects, out Vector2 min, out Vector2 max )
    {
      min = new Vector2( float.MaxValue );
      max = new Vector2( float.MinValue );

      foreach( var o in ForEachComponent<TextObject>() )
      {
        var r = o.GetBoundingBox();
        if( r.Right > max.X )
          max.X = r.Right;

        if( r.Left < min.X )
          min.X = r.Left;

        if( r.Bottom > max.Y )
          max.Y = r.Bottom;

        if( r.Top < min.Y )
          min.Y = r.Top;
      }
    }

    private void RefreshUI()
    {
      // Every child is removed first so that a refresh never stacks a second copy of the layout.
      foreach ( GameObject o in ForEachComponent() )
        DetachComponent( o );

      // Each row holds a label, its font, a bar fill from 0 to 1 (or -1 for a heading with no
      // bar), the bar colour, and info text shown after the bar.
      var textColumn = new List<Tuple<string, SpriteFont, float, Color, string>>();
      {
        // The fill is the share of the next grade's required XP that has already been earned.
        float percentage = ( ComponentOwner.Player.Player.XP / (float)DataManager.GetRequiredXP( ComponentOwner.Player.Player.Level + 1 ) );
        textColumn.Add( new Tuple<string, SpriteFont, float, Color, string>( "Pilot Grade " + ComponentOwner.Player.Player.Level, FontManager.GetFont( "Arial_Title" ).Small, percentage, Color.SteelBlue, string.Empty ) );
        textColumn.Add( new Tuple<string, SpriteFont, float, Color, string>( "Attributes", FontManager.GetFont( "Arial_Title" ).Small, -1, Color.White, string.Empty ) );
        textColumn.Add( new Tuple<string, SpriteFont, float, Color, string>( "Spare", FontManager.GetFont( "Arial_Standard" ).Big, -1, Color.White, ComponentOwner.Player.Player.GetAttribute( "Spare" ).ToString() ) );
        var descriptions = new[] { "Damage", "HP", "Polarisation", "Engine" };
        for ( int i = 0; i < mAttributes.Length; i++ )
        {
          // Each attribute point is shown as 5%, so 3 points read "+15% Additional Damage".
          string text = '+' + ( ComponentOwner.Player.Player.GetAttribute( mAttributes[i] ) * 5 ).ToString() + "% Additional " + descriptions[i];
          if ( ComponentOwner.Player.Player.GetAttribute( mAttributes[i] ) >= PlayerData.MaxAttribute )
            text += " - Maxed";

          textColumn.Add( new Tuple<string, SpriteFont, float, Color, string>( mAttributes[i], FontManager.GetFont( "Arial_Standard" ).Big, ComponentOwner.Player.Player.GetAttribute( mAttributes[i] ) / (float)PlayerData.MaxAttribute, Color.Goldenrod, text ) );
        }

        textColumn.Add( new Tuple<string, SpriteFont, float, Color, string>( "Talents", FontManager.GetFont( "Arial_Title" ).Small, -1, Color.White, string.Empty ) );
        descriptions = new[] { "Additional Manoeuvrability", "Additional Drop Chance", "Additional Metal Mined", "Less Heat Produced", "Less Reload Time", "Faster Refire Rate" };
        for ( int i = 0; i < mTalents.Length; i++ )
        {
          // Talents count 3% per level and cap at level 3, so level 2 shows +6% with a bar
          // two-thirds full.
          string text = '+' + ( ComponentOwner.Player.Player.GetTalent( mTalents[i] ) * 3 ).ToString() + "% " + descriptions[i];
          if ( ComponentOwner.Player.Player.GetTalent( mTalents[i] ) >= 3 )
            text += " - Maxed";

          textColumn.Add( new Tuple<string, SpriteFont, float, Color, string>( mTalents[i], FontManager.GetFont( "Arial_Standard" ).Big, ComponentOwner.Player.Player.GetTalent( mTalents[i] ) / (float)3, Color.Goldenrod, text ) );
        }
      }

      var maxWidth = 0f;
      float border = FontManager.GetFont( "Arial_Standard" ).Big.LineSpacing * 0.5f;

      // The widest label sets the column where the bars start, so all bars line up.
      for ( int i = 0; i < textColumn.Count; i++ )
      {
        float width = textColumn[i].Item2.MeasureString( textColumn[i].Item1 ).X;
        if ( width > maxWidth )
          maxWidth = width;
      }

      var position = Position;
      foreach ( Tuple<string, SpriteFont, float, Color, string> tuple in textColumn )
      {
        position.X = Position.X + border;

        var tText = new TextObject( tuple.Item1, tuple.Item2, 1, position, ComponentOwner );
        AttachComponent( tText );

        position.X = position.X + maxWidth + border;
        if( tuple.Item3 >= 0 )
        {
          var progress = Configuration.DefaultViewport.TitleSafeArea;
          progress.Height = tText.RenderComponent.GetBounds().Height;
          // Bars are a third of the title-safe width, or a sixth when info text must fit after
          // them.
          progress.Width = progress.Width / ( string.IsNullOrEmpty( tuple.Item5 ) ? 3 : 6 );
          progress.X = (int)Math.Round( position.X );
          // The bar sits in the middle half of the label height: for a 20-pixel label it starts 5
          // pixels down and is 10 pixels tall.
          progress.Y = (int)Math.Round( position.Y + progress.Height * 0.25f );
          progress.Height = progress.Height - (int)Math.Round( progress.Height * 0.5f );
          var pb = new ProgressBar( progress, ComponentOwner );
          pb.Percentage = tuple.Item3;
          pb.ForegroundColour = tuple.Item4;
          pb.BackgroundColour = DrawManager.SpaceColour;
          AttachComponent( pb );

          position.X = position.X + progress.Width + tuple.Item2.LineSpacing;
        }
        else
        {
          // Headings get an extra half line of space above them, and the label is moved down to
          // match.
          position.Y = position.Y + border;
          tText.Position = new Vector2( tText.Position.X, position.Y );
        }

        if ( !string.IsNullOrEmpty( tuple.Item5 ) )
        {
          var tInfo = new TextObject( tuple.Item5, tuple.Item2, 1, position, ComponentOwner );
          AttachComponent( tInfo );
          position.X = position.X + tInfo.RenderComponent.GetBounds().Width + border;
        }

        // Each row advances by its label height plus the border, whether or not it had a bar.
        position.Y = position.Y + tText.RenderComponent.GetBounds().Height + border;
      }

      {
        Vector2 min = Vector2.Zero;
        Vector2 max = Vector2.Zero;

        GetHighestValue( ForEachComponent<TextObject>().ToArray(), out min, out max );
        position.X = position.X + max.X + border;

        var vp = Configuration.DefaultViewport.Bounds;
        // The whole block is shifted vertically by y so that its text extents are centred on the
        // viewport, and every drawable moves by the same amount.
        float height = vp.Bottom - max.Y - min.Y;
        vp = Configuration.DefaultViewport.Bounds;
        // With a viewport from 0 to 720 and text spanning 100 to 500, height is 120 and y is 60,
        // which moves the text to 160 to 560, centred on 360.
        float y = ( height + vp.Top ) * 0.5f;

        foreach ( DrawableObject o in ForEachComponent<DrawableObject>() )
          o.Position += new Vector2( 0, y );
        position.Y = position.Y + y;


        GetHighestValue( ForEachComponent<TextObject>().ToArray(), out min, out max );
        // The extents are measured again after the shift, so the increase entries and talent
        // progress text start just right of the widest text.
        position.X = max.X + border;

        if ( ComponentOwner.Player.Player.GetAttribute( "Spare" ) > 0 )
        {
          // Builds one row with a cell per attribute. A maxed attribute's cell is left unset, and
          // its yColumn value stays zero.
          var availableTexts = new string[1, mAttributes.Length];
          var yColumn = new float[availableTexts.Length];

          for ( int i = 0; i < mAttributes.Length; i++ )
          {
            if( ComponentOwner.Player.Player.GetAttribute( mAttributes[i] ) < PlayerData.MaxAttribute )
            {
              availableTexts[0, i] = "+5% Increase";
              foreach ( TextObject o in ForEachComponent<TextObject>() )
              {
                if ( o.RenderComponent.RenderText == mAttributes[i] )
                {
                  // Records the vertical centre of the matching attribute label so that the entry
                  // lines up with it.
                  yColumn[i] = o.Position.Y + ( o.RenderComponent.GetBounds().Height * 0.5f );
                  break;
                }
              }
            }
          }

          CreateDisplay( availableTexts, FontManager.GetFont( "Arial_Standard" ).Big, position, TextAlignment.Left | TextAlignment.Middle, Bounds );
          var texts = GetDisplay();

          for ( int i = texts.GetLength( 1 ) - 1; i >= 0; i-- )
          {
            if ( texts[0, i] == null )
              continue;

            // Each entry is placed a border past the text extents, at the vertical centre of its
            // attribute label.
            texts[0, i].Position = new Vector2( position.X + border + texts[0, i].RenderComponent.Centre.X, yColumn[i] );
            DetachComponent( texts[0, i] );
            AttachComponent( texts[0, i] );
          }
        }

        for ( int i = 0; i < mTalents.Length; i++ )
        {
          if( ComponentOwner.Player.Player.GetTalent( mTalents[i] ) < 3 )
          {
            // Talents below level 3 show progress toward the next level: with 40 asteroids mined
            // and a threshold of 50, Mining reads "40 / 50 Asteroids Mined". Hours flown are
            // formatted without decimals.
            int threshold = ComponentOwner.Player.Player.GetNextTalentThreshold( mTalents[i] );
            string text =
              mTalents[i] switch {
                "Piloting" => ComponentOwner.Player.Player.TimePlayed.TotalHours.ToString( "###,###,##0" ) + ' ' + '/' + ' ' + threshold + " Hours Flown",
                "Salvaging" => ComponentOwner.Player.Player.DebrisKills.ToString( "###,###,##0" ) + ' ' + '/' + ' ' + threshold + " Wrecks Salvaged",
                "Mining" => ComponentOwner.Player.Player.AsteroidKills.ToString( "###,###,##0" ) + ' ' + '/' + ' ' + threshold + " Asteroids Mined",
                "Lasers" => ComponentOwner.Player.Player.GetKills( DamageType.Laser ).ToString( "###,###,##0" ) + ' ' + '/' + ' ' + threshold + " Ships Destroyed",
                "Mass Drivers" => ComponentOwner.Player.Player.GetKills( DamageType.Mass ).ToString( "###,###,##0" ) + ' ' + '/' + ' ' + threshold + " Ships Destroyed",
                "Plasma Cannons" => ComponentOwner.Player.Player.GetKills( DamageType.Plasma ).ToString( "###,###,##0" ) + ' ' + '/' + ' ' + threshold + " Ships Destroyed",
                _ => string.Empty,
              };

            var textObject = new TextObject( text, FontManager.GetFont( "Arial_Standard" ).Big, 1, position, ComponentOwner );
            // The progress text takes the vertical position of the talent's label row.
            foreach ( TextObject o in ForEachComponent<TextObject>() )
            {
              if ( o.RenderComponent.RenderText == mTalents[i] )
              {
                textObject.Position = new Vector2( position.X, o.Position.Y );
                break;
              }
            }
            AttachComponent( textObject );
          }
        }
      }
    }

    /// <summary>
    /// These names are the keys passed to GetAttribute and GetTalent and also the label text
    /// matched when lining up entries. Their order must match the description arrays in RefreshUI.
    /// </summary>
    private static string[] mAttributes = new[] { "Weapons", "Shield", "Armour", "Engines" };
    private static string[] mTalents = new[] { "Piloting", "Salvaging", "Mining", "Lasers", "Mass Drivers", "Plasma Cannons" };
  }
}
