using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using SpaceSalvagerBeta.Components.Multiplayer;
using SpaceSalvagerBeta.Managers;
using SpaceSalvagerBeta.Objects.GameObjects;
using SpaceSalvagerBeta.Objects.Menus.Menu_Classes;
using SpaceSalvagerBeta.Objects.Menus.Menu_Items;
using static SpaceSalvagerBeta.Objects.RenderObjects.Text;

namespace SpaceSalvagerBeta.Objects.Menus.StationMenu.Specifics
{
    /// <summary>
    /// The station's first tab: saving the profile and the multiplayer session. Without a session
    /// it offers hosting and joining a server; with one, the view of it.
    /// </summary>
    public class Hub : ButtonMenu
    {
        public Hub(Rectangle bounds, RootMenu owner)
            : base(bounds, owner)
        {
            RefreshDisplay();
        }

        protected override void Initialise()
        {
            base.Initialise();

            SetControls(new string[][] { new string[] { "Press", "Enter", "or", "A-Button", "to Select" } },
                new Color[][] { new Color[] { Color.White, Color.Green, Color.White, Color.Green, Color.White } });

            AddEvent(Buttons.B, Keys.Escape, null, () => Destroy());
        }

        protected override void ActivateButton(DrawableObject button)
        {
            base.ActivateButton(button);

            switch (((TextObject)button).RenderComponent.RenderText)
            {
                case "Save Profile":
                    {
                        // The station menu stops while the save picker is up, so the picker's Enter
                        // and Escape do not reach this menu too.
                        ComponentOwner.Enabled = false;
                        ComponentOwner.Player.Save(delegate(object sender, PlayerData data) { ComponentOwner.Enabled = true; });

                        if (ComponentOwner.Player.IsMasterPlayer())
                            SoundManager.PlaySoundEffect("click");
                        break;
                    }
                case "Host Server":
                    {
                        ComponentOwner.Game.Components.Add(new Server(ComponentOwner.Game, ComponentOwner.Player));
                        RefreshDisplay();

                        if (ComponentOwner.Player.IsMasterPlayer())
                            SoundManager.PlaySoundEffect("click");
                        break;
                    }
                case "Join Server":
                    OpenMenu(new Multiplayer_Selection(Position, ComponentOwner));
                    break;
                case "View Server":
                    OpenMenu(new Multiplayer_View(Position, ComponentOwner));
                    break;
            }
        }

        /// <summary>
        /// Shows a multiplayer menu in this menu's place; on its exit the entries follow the
        /// session, which it may have opened or closed.
        /// </summary>
        private void OpenMenu(SubMenu menu)
        {
            menu.Exiting += delegate(object sender, EventArgs args)
            {
                Visible = true;
                RefreshDisplay();
            };

            SwitchMenus(menu);
            Visible = false;
        }

        private void RefreshDisplay()
        {
            List<string> entries = new List<string>();
            entries.Add("Save Profile");

            if (ComponentOwner.Game.MultiplayerEntity == null)
            {
                entries.Add("Host Server");
                entries.Add("Join Server");
            }
            else
            {
                entries.Add("View Server");
            }

            string[,] grid = new string[1, entries.Count];
            for (int i = 0; i < entries.Count; i++)
                grid[0, i] = entries[i];

            CreateDisplay(grid, FontManager.GetFont("Arial_Title").Small, Position, TextAlignment.Left, Bounds);
        }
    }
}
