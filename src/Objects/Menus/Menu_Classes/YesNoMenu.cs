/*
 * Shows a title above a Yes button and a No button, and runs one of the handlers given at
 * construction when a button is activated. The first handler belongs to Yes and the second to No.
 * The menu destroys itself before running the chosen one.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using SpaceSalvagerBeta.Managers;
using SpaceSalvagerBeta.Objects.GameObjects;
using SpaceSalvagerBeta.Objects.Menus.Menu_Items;
using static SpaceSalvagerBeta.Objects.RenderObjects.Text;

namespace SpaceSalvagerBeta.Objects.Menus.Menu_Classes
{
/// <summary>
/// This menu will ask some yes/no question and produce the desired results based on the response option.
/// </summary>
public class YesNoMenu : ButtonMenu
{
    private EventHandler[] mEvents;

    public YesNoMenu( Rectangle bounds, RootMenu root, String title, params EventHandler[] events )
        : base( bounds, root )
    {
        // The handlers are copied into a new array, so later changes to the caller's array do not
        // affect the menu.
        this.mEvents = new EventHandler[events.Length];
        events.CopyTo( this.mEvents, 0 );
        String[,] options = { { "Yes" }, { "No" } };

        this.CreateDisplay( options, FontManager.GetFont( "Arial_Title" ).Small, new Vector2( bounds.Left, bounds.Top ), TextAlignment.Centre, bounds );

        TextObject txtTitle = new TextObject( title, FontManager.GetFont( "Arial_Title" ).Big, 1.0f, new Vector2( bounds.Width * 0.5f + bounds.Left, bounds.Top ), root );
        txtTitle.RenderComponent.SetAlignment( TextAlignment.CentreTop );
        this.AttachComponent( txtTitle );
    }

    protected override void Initialise()
    {
        base.Initialise();
        // B or Escape closes the menu without running either handler.
        this.AddEvent( Buttons.B, Keys.Escape, null, delegate()
        {
            this.Destroy();
        } );
    }

    protected override void ActivateButton( DrawableObject button )
    {
        base.ActivateButton( button );
        EventHandler eventToHandle = null;
        // Matching is on the button text, so these labels must stay the same as the options passed
        // to CreateDisplay.
        switch ( ( button as TextObject ).RenderComponent.RenderText )
        {
        case "Yes":
            eventToHandle = this.mEvents[0];
            break;

        case "No":
            eventToHandle = this.mEvents[1];
            break;
        }

        // A null handler leaves the menu open after the press.
        if ( eventToHandle != null )
        {
            this.Destroy();
            eventToHandle.Invoke( this, null );
        }

    }
}
}
