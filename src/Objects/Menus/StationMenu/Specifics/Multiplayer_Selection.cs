/*
 * Presents discovered game servers as a button list and joins the selected one. It shares the
 * game's Client component, creating and registering one only if none is present. Every Update asks
 * that client for its discovered servers, refreshes the count label and rebuilds the list when
 * needed. Focus changes pass the selected server's info to the side panel, and the bound actions
 * connect, request a new discovery pass or back out.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using SpaceSalvagerBeta.Components.Multiplayer;

using SpaceSalvagerBeta.Managers;
using SpaceSalvagerBeta.Objects.Menus.Menu_Classes;
using SpaceSalvagerBeta.Objects.Menus.Menu_Items;
using SpaceSalvagerBeta.Objects.RenderObjects;
using SpaceSalvagerBeta.Utilities;

namespace SpaceSalvagerBeta.Objects.Menus.StationMenu.Specifics
{ 
    public class Multiplayer_Selection : ButtonMenu
    {
        /*
         * This class describes a menu item that organises all servers that are both accessible and broadcasted to the client.
         * The server information will then be used to connect to the game server.
         */
        private Client mClient;
        private List<Client.ServerInfo> mServers;

        //Display items
        Data_Display mDataDisplay;
        TextObject mStatus;

        public Multiplayer_Selection(Vector2 position, RootMenu root)
            :base(GetBounds(position), root)
        {
            //Set basic information
            mServers = new List<Client.ServerInfo>();

            // Only the first Client found is used.
            foreach (GameComponent comp in root.Game.Components)
                if (comp is Client)
                {
                    mClient = comp as Client;
                    break;  
                }

            if (mClient == null)
            {
                mClient = new Client(root.Game, root.Player);
                root.Game.Components.Add(mClient);
            }

            this.Exiting += delegate(object a, EventArgs b)
            {
                // On exit the client is removed only when no connection is open or pending. A
                // client that just connected has to stay alive.
                if (mClient.Peer.ConnectionsCount <= 0 && !mClient.Connecting)
                {
                    ComponentOwner.Game.Components.Remove(mClient);
                    mClient.Dispose();
                }
            };
            string stat = "0 Servers";
            FontManager.SpriteFontManager manager = FontManager.GetFont("Arial_Title");

            // The status text starts at the menu position and is moved right by half the menu
            // width a few lines below.
            mStatus = new TextObject(stat, manager.Small, 1, Position, ComponentOwner);
            mStatus.RenderComponent.SetAlignment(Text.TextAlignment.Centre | Text.TextAlignment.BaseLeft);
            AttachComponent(mStatus);

            //Set dimensions of display
            Rectangle bounds = Configuration.DefaultViewport.TitleSafeArea;
            // The panel takes the title-safe strip to the right of this menu; for example, with a
            // safe area from 64 to 1216 and the menu ending at 832, it spans x 832 to 1216.
            bounds.Width = bounds.Right - Bounds.Right;
            bounds.X = Bounds.Right;

            mStatus.Position = new Vector2(mStatus.Position.X + Bounds.Width * 0.5f, mStatus.Position.Y);
            mDataDisplay = new Data_Display(bounds, root);
            AttachComponent(mDataDisplay);

            //Set control scheme.
            List<string> Keys = new List<string>();
            List<Color> Keys_Colour = new List<Color>();

            List<string> Buttons = new List<string>();
            List<Color> Buttons_Colour = new List<Color>();

            // Two prompt rows are built in parallel with their colour lists, and each string needs
            // a colour at the same position. The first row reads "Press R or Y-Button to Refresh"
            // and the second "Left-Click or A-Button to Join".
            Buttons.AddRange(new string[] { "Left-Click", "or" });
            Buttons_Colour.AddRange(new Color[] { Color.Green, Color.White });

            Keys.AddRange(new string[] { "Press R", "or" });
            Keys_Colour.AddRange(new Color[] { Color.Yellow, Color.White });

            Buttons.AddRange(new string[] { "A-Button", "to Join   " });
            Buttons_Colour.AddRange(new Color[] { Color.Green, Color.White });

            Keys.Add("Y-Button"); Keys.Add("to Refresh");
            Keys_Colour.AddRange(new Color[] { Color.Yellow, Color.White });

            string[][] a = new string[][] { Keys.ToArray(), Buttons.ToArray() };
            SetControls(a, new Color[][] { Keys_Colour.ToArray(), Buttons_Colour.ToArray() });
        }

        protected override void Initialise()
        {
            base.Initialise();

            //Set controls for button.
            AddEvent(Buttons.A, Keys.Enter, GamePadManager.MouseButton.Left, delegate
            {
                if (GetServer().HasValue)
                {
                    // If ConnectToServer returns false, the menu stays open so the player can pick
                    // again.
                    if (mClient.ConnectToServer(GetServer().Value))
                    {
                        Destroy();
                    }
                }
            });

            AddEvent(Buttons.Y, Keys.R, null, delegate
            {
                mClient.LookForServers();
            });

            AddEvent(Buttons.B, Keys.Escape, null, delegate
            {
                // Backing out drops the shared client regardless of its connections, so the next
                // selection menu creates a fresh one.
                ComponentOwner.Game.Components.Remove(mClient);
                mClient.Dispose();
                Destroy();
            });
        }

        protected override void Update(float delta)
        {
            base.Update(delta);
            Client.ServerInfo[] info = mClient.GetDiscoveredServers();
            // The "#0" custom format always prints at least one digit, so 0 gives "0 Servers
            // Found" and 3 gives "3 Servers Found".
            mStatus.RenderComponent.SetText(info.Length.ToString("#0 Servers Found"));

            //Check to see if a new server has been found.
            // The first frame builds the list or its placeholder; after that it is rebuilt only
            // when a server appears that isn't already in mServers. A server that drops out alone
            // does not trigger a rebuild.
            bool rebuild = GetDisplay() == null;
            foreach (Client.ServerInfo server in info)
                if (!mServers.Contains(server))
                {
                    rebuild = true;
                    break;
                }

            if (rebuild)
            {
                string[,] display = null;

                if (info.Length > 0)
                {
                    // mServers is replaced only when servers exist; with none found, it keeps its
                    // old entries while the placeholder is shown.
                    mServers.Clear(); mServers.AddRange(info);
                    // The grid has one column and one row per server, so two servers give a 2 by 1
                    // grid of names.
                    display = new string[info.Length, 1];
                    for(int i = 0; i < info.Length; i++)
                        display[i,0] = info[i].Name;
                }
                else
                {
                    display = new string[1,1];
                    display[0,0] = "No Servers";
                }

                CreateDisplay(display, FontManager.GetFont("Arial_Standard").Big, Position, Text.TextAlignment.Left, Bounds);                
            }
        }

        protected override void ChangeFocus(ref Point new_focus)
        {
            base.ChangeFocus(ref new_focus);

            // GetServer yields null when nothing is listed or when the focused row names no known
            // server, as with the placeholder, and null clears the panel's focus.
            Client.ServerInfo? server = GetServer();
            if (server.HasValue)
                mDataDisplay.ItemFocus = server.Value;
            else
                mDataDisplay.ItemFocus = null;
        }

        private Client.ServerInfo? GetServer()
        {
            if (GetDisplay() != null)
            {
                // Matching is by displayed text, so among servers sharing a name, the first one in
                // mServers is chosen.
                string name = (GetActiveButton().RenderComponent as Text).RenderText;
                mDataDisplay.ItemFocus = null;

                foreach (Client.ServerInfo info in mServers)
                    if (info.Name == name)
                        return info;
            }

            return null;
        }

        /// <summary>
        /// This is static because the base constructor call needs the bounds before the instance
        /// exists.
        /// </summary>
        private static Rectangle GetBounds(Vector2 position)
        {
            Rectangle rtn;

            rtn = Configuration.DefaultViewport.TitleSafeArea;
            rtn.X = (int)Math.Round(position.X);
            // The top edge sits one title-font line height below the given position.
            rtn.Y = (int)Math.Round(position.Y + FontManager.GetFont("Arial_Title").Small.MeasureString("A").Y);
            rtn.Width = Configuration.DefaultViewport.TitleSafeArea.Right - rtn.Left;
            // The right third of the title-safe width is removed and left to the data panel; a
            // 1152-wide safe area loses 384.
            rtn.Width -= (int)Math.Round(Configuration.DefaultViewport.TitleSafeArea.Width / 3f);
            rtn.Height = Configuration.DefaultViewport.TitleSafeArea.Bottom - rtn.Top;

            return rtn;
        }
    }
}
