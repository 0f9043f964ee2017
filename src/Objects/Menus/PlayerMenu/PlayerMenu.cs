/*
 * Builds the player's root menu in three steps. First comes a black rectangle at 75% opacity over
 * the default viewport, then the content that RootMenu creates, then a navigation bar at the
 * top-left corner of the title-safe area.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpaceSalvagerBeta.Managers;
using SpaceSalvagerBeta.Objects.GameObjects;
using SpaceSalvagerBeta.Objects.Menus.Menu_Classes;
using SpaceSalvagerBeta.Objects.RenderObjects;

namespace SpaceSalvagerBeta.Objects.Menus.PlayerMenu
{
    public class PlayerMenu : RootMenu
    {
        #region Constructors

        public PlayerMenu(LocalPlayer player)
            : base(player.Game, player)
        {
        }

        #endregion

        #region Menu Methods

        public override void Initialize()
        {
            //Draws background rectangle.
            Rectangle rect = Configuration.DefaultViewport.Bounds;
            // The object is placed at half the viewport size, the screen centre. It is added
            // first, ahead of the menu content and the navigation bar.
            DrawableObject back = new DrawableObject(new Vector2(rect.Width, rect.Height) * 0.5f, this);
            back.RenderComponent = new Rectangular(rect, "Blank", back, 0f, new Color(0, 0, 0, 0.75f), SpriteEffects.None);
            AddGameObject(back);

            //base handles creation of menu
            base.Initialize();

            //Create Navigation Bar.
            Rectangle fill = Configuration.DefaultViewport.TitleSafeArea;
            Specifics.Navigation_Bar navBar = new Specifics.Navigation_Bar(new Vector2(fill.Left, Configuration.DefaultViewport.TitleSafeArea.Top), this);
            AddGameObject(navBar);
        }

        #endregion
    }
}
