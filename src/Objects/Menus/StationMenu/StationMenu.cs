/*
 * Root menu for a docked player. It adds a full-screen station background and a navigation bar
 * placed at the top-left of the title-safe area. IsInMenu reports a submenu as open whenever that
 * bar is disabled.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using SpaceSalvagerBeta.Managers;
using SpaceSalvagerBeta.Objects.GameObjects;
using SpaceSalvagerBeta.Objects.Menus.Menu_Classes;
using SpaceSalvagerBeta.Objects.Menus.StationMenu.Specifics;

namespace SpaceSalvagerBeta.Objects.Menus.StationMenu
{
public class StationMenu : RootMenu
{
    Navigation_Bar mNavigationBar;

    public StationMenu( LocalPlayer player )
        : base( player.Game, player )
    {
    }

    public override void Initialize()
    {
        Rectangle screenDim = Configuration.DefaultViewport.Bounds;
        DrawableObject backgroundImage = new DrawableObject( new Vector2( screenDim.Width, screenDim.Height ) * 0.5f, this );
        backgroundImage.RenderComponent = new RenderObjects.Rectangular( screenDim, "station_background", backgroundImage, 0.0f, Color.White, SpriteEffects.None );
        // The background is added before base.Initialize and the bar after it, so the background
        // comes first in the object list.
        this.AddGameObject( backgroundImage );
        base.Initialize();
        mNavigationBar = new Navigation_Bar( new Vector2( Configuration.DefaultViewport.TitleSafeArea.Left, (float)Configuration.DefaultViewport.TitleSafeArea.Top ), this );
        this.AddGameObject( mNavigationBar );


    }

    /// <summary>
    /// Checks to see if any menu is currently open.
    /// </summary>
    /// <returns>True if any menus are open</returns>
    public bool IsInMenu()
    {
        // mNavigationBar is only set in Initialize, so this must not be called before Initialize.
        return !mNavigationBar.Enabled; 
    }


}
}
