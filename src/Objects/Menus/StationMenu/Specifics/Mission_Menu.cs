/*
 * Station menu listing available missions by destination name, with a detail panel showing the
 * focused mission. Up to eight missions are laid out in a 2×4 grid. A separate grid maps each cell
 * back to its mission, so focus changes and selection can look the mission up. Confirming takes
 * the mission from the mission manager, gives it to the player and relabels its button "Assigned".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SpaceSalvagerBeta.Objects.Menus.Menu_Classes;
using SpaceSalvagerBeta.Objects.Menus.Menu_Items;
using Microsoft.Xna.Framework;
using SpaceSalvagerBeta.Managers;
using SpaceSalvagerBeta.Objects.Missions;
using Microsoft.Xna.Framework.Input;
using static SpaceSalvagerBeta.Objects.RenderObjects.Text;

namespace SpaceSalvagerBeta.Objects.Menus.StationMenu.Specifics
{
    public class Mission_Menu : ButtonMenu
    {
        public Mission_Menu(Rectangle bounds, RootMenu root, Mission[] missions) : base(bounds, root)
        {
            // An empty list shows only "No Jobs", with no controls and no detail panel.
            if (missions.Length <= 0)
            {
                string[,] none = new string[1,1];
                none[0,0] = "No Jobs";
                CreateDisplay(none, FontManager.GetFont("Arial_Title").Big, new Vector2((float)bounds.Left, (float)bounds.Top), TextAlignment.Centre, Bounds);
                SetControls(new string[0][], new Color[0][]);
                return;
            }
            {
                Mission[] determined = missions;
                // The list is padded to eight slots, so the grid is 8/4 = 2 rows by 8/2 = 4
                // columns. At most eight missions fit, because CopyTo throws on more.
                missions = new Mission[8];
                determined.CopyTo(missions, 0);

                Mission[,] arrangement = new Mission[(missions.Length / 4), (missions.Length / 2)];
                string[,] labels = new string[(missions.Length / 4), (missions.Length / 2)];

                int key = 0;
                // The grid is filled row by row, so key = i*4 + j. For example, mission 5 lands at
                // row 1, column 1. Empty slots keep a null label and a null mission.
                for (int i = 0; i < labels.GetLength(0); i++)
                {
                    for (int j = 0; j < labels.GetLength(1); j++)
                    {
                        if (missions[key] != null)
                        {
                            arrangement[i, j] = missions[key];
                            labels[i, j] = missions[key].Destination.Name;
                        }
                        key++;
                    }
                }

                // The controls are set before the layout because the detail panel's height below
                // uses their bounds.
                this.ToggleControls();

                Rectangle totalMissionsArea = Configuration.DefaultViewport.TitleSafeArea;
                totalMissionsArea.X = bounds.Left;
                totalMissionsArea.Y = bounds.Top;
                totalMissionsArea.Height = Configuration.DefaultViewport.TitleSafeArea.Bottom - totalMissionsArea.Top;
                totalMissionsArea.Width = Configuration.DefaultViewport.TitleSafeArea.Right - totalMissionsArea.Left;
                // The mission list takes the left two-thirds of the title-safe area from the
                // menu's corner. For example, a width of 900 becomes 600. The detail panel gets
                // the rest.
                totalMissionsArea.Width = (int)System.Math.Round(totalMissionsArea.Width / 3.0f * 2.0f);

                Rectangle dataDisplayArea = totalMissionsArea;
                dataDisplayArea.X += totalMissionsArea.Width;
                dataDisplayArea.Width = Configuration.DefaultViewport.TitleSafeArea.Right - dataDisplayArea.Left;
                dataDisplayArea.Height = dataDisplayArea.Height - this.GetControlsBounds().Height;

                CreateDisplay(labels, FontManager.GetFont("Arial_Standard").Big, new Vector2((float)totalMissionsArea.Left, (float)totalMissionsArea.Top), TextAlignment.Left | TextAlignment.Top, totalMissionsArea);

                float lowestY = float.MaxValue;
                foreach (TextObject obj in this.ForEachComponent<TextObject>())
                {
                    foreach (SpaceSalvagerBeta.Objects.RenderObjects.RenderObject ro in obj.ForEachComponent<SpaceSalvagerBeta.Objects.RenderObjects.RenderObject>())
                    {
                        // This finds the top edge of each rendered glyph. The smallest of these
                        // edges sets the detail panel's top, so the panel lines up with the first
                        // label row.
                        float lowWater = ro.Owner.Position.Y - ro.Centre.Y * ro.Scale.Y;
                        if (lowWater < lowestY)
                        {
                            lowestY = lowWater;
                        }
                    }
                }
                dataDisplayArea.Y = (int)System.Math.Round(lowestY);
                dataDisplayArea.Height = Configuration.DefaultViewport.TitleSafeArea.Bottom - dataDisplayArea.Top;
                Data_Display display = new Data_Display(dataDisplayArea, root);
                // The panel starts on the first mission, which matches the focus at cell (0,0).
                display.ItemFocus = arrangement[0,0];
                AttachComponent(display);

                this.OnChangeFocus += delegate(ButtonMenu sender, Point new_focus)
                {
                    TextObject text = sender.GetActiveButton() as TextObject;
                    // A taken mission shows no details.
                    if (text.RenderComponent.RenderText == "Assigned")
                    {
                        display.ItemFocus = null;
                    }
                    else
                    {
                        // The focus point's X is the row and its Y is the column.
                        display.ItemFocus = arrangement[new_focus.X, new_focus.Y];
                    }
                };
            }
        }
        protected override void Initialise()
        {
            base.Initialise();
            AddEvent(Buttons.B, Keys.Escape, null, delegate()
            {
                this.Destroy();
            });
            AddEvent(Buttons.A, Keys.Enter, GamePadManager.MouseButton.Left, delegate()
            {
                // SelectMission runs before the master-player check, so a mission can be taken by
                // any player. Only the click sound is limited to the master player.
                if (ComponentOwner is StationMenu && this.SelectMission() && ComponentOwner.Player.IsMasterPlayer())
                {
                    SpaceSalvagerBeta.Managers.SoundManager.PlaySoundEffect("click");                
                }
            });
        }
        private bool SelectMission()
        {
            Mission selected = null;
            // Only the first detail panel is used, and its focus is cleared whether or not the
            // mission is taken.
            foreach (Data_Display display in this.ForEachComponent<Data_Display>())
            {
                selected = display.ItemFocus as Mission;
                display.ItemFocus = null;
                break;
            }
            // A mission is taken only if it has not expired according to the mission manager.
            if (selected != null && ComponentOwner.Game.MissionManager.GetMissionExpiry(selected) > 0)
            {
                ComponentOwner.Game.MissionManager.TakeMission(selected);
                ComponentOwner.Player.AddMission(selected);
                foreach (TextObject text in this.ForEachComponent<TextObject>())
                {
                    // Only the first label matching the destination name is relabelled, so if two
                    // missions share a destination, the first label found changes.
                    if (text.RenderComponent.RenderText == selected.Destination.Name)
                    {
                        text.RenderComponent.SetText("Assigned");
                        break;
                    }
                }
                return true;
            }
            return false;
        }
        private void ToggleControls()
        {
            List<string> ActiveText = new List<string>();
            List<Color> ActiveColours = new List<Color>();

            //Not in Flight.
            if (ComponentOwner is StationMenu)
            {
                ActiveText.Add("Press");
                ActiveColours.Add(Color.White);

                ActiveText.AddRange(new string[] {"Enter", "or"});
                ActiveColours.AddRange(new Color[] {Color.Green, Color.White});
           
                ActiveText.AddRange(new string[] {"A-Button", "to Contract"});
                ActiveColours.AddRange(new Color[] {Color.Green, Color.White});
            }
                // Outside a StationMenu, the controls are set to a single empty row.
                string[][] text2D = new string[][] { ActiveText.ToArray() };
                this.SetControls(text2D, new Color[][] { ActiveColours.ToArray() });
        }
    }
}
