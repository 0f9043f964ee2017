/*
 * Shows the active ship inside a circle, with its equipment slots placed around the rim, and lets
 * a station player refit the ship from the slots. Each update takes the angle of the left
 * thumbstick, or of the mouse from the circle's centre, and finds the slot whose arc covers that
 * angle. That slot is highlighted, and its fitted item, or the ship when the slot is empty, goes
 * to the side data display. Changing a slot swaps this menu out of the owner for a list of
 * matching inventory items and swaps it back when the list exits. Removing and fitting run through
 * StripFitting, which rebuilds the slots. The slot objects are shared through mSlots (keyed
 * "Shield", "Armour", "Engine", "Weapon_n") and mSlotHighlights, and both are built from mRadius
 * and mCentre.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using SpaceSalvagerBeta.Managers;
using SpaceSalvagerBeta.Objects.Data;
using SpaceSalvagerBeta.Objects.Data.Ships;
using SpaceSalvagerBeta.Objects.Data.Ships.Modules;
using SpaceSalvagerBeta.Objects.Data.Ships.Modules.Health;
using SpaceSalvagerBeta.Objects.Data.Ships.Modules.Weapons;
using SpaceSalvagerBeta.Objects.GameObjects;
using SpaceSalvagerBeta.Objects.Menus.Menu_Classes;
using SpaceSalvagerBeta.Objects.RenderObjects;
using SpaceSalvagerBeta.Utilities;

namespace SpaceSalvagerBeta.Objects.Menus.StationMenu.Specifics
{
    public class Hangar_Bay : SubMenu
    {
        #region Fields (13)

        private ButtonMenu mHangarBay;
        private Data_Display mDataDisplay;

        /// <summary>
        /// Serves both as the spin rate in radians per second and as a quarter-turn angle when
        /// laying out and drawing the rim.
        /// </summary>
        private const float RotationSpeed = MathHelper.PiOver2;
        /// <summary>
        /// Pixel thickness of the outer ring; the gauge rings use half of it.
        /// </summary>
        private const int Width = 16;

        /// <summary>
        /// Null whenever no slot is focused or the focused slot is empty; EnterEquipmentMenu and
        /// StripFitting act on it.
        /// </summary>
        private ItemData mCurrentFocus;
        private ActiveShipData mShip;

        private Dictionary<string, DrawableObject> mSlots;
        /// <summary>
        /// Maps each slot to its item-coloured dashed outline, whose Fade marks focus.
        /// </summary>
        private Dictionary<DrawableObject, Sprite> mSlotHighlights;

        private Sprite mCentreSprite;
        private Vector2 mCentre;
        private float mRadius;

        private Color mActiveColour;
        private Color mInactiveColour;

        #endregion

        #region Constructors (1)

        public Hangar_Bay (Vector2 position, ButtonMenu hangar, Point bounds, ActiveShipData ship)
            : base(CalculateBounds(position, bounds), hangar.ComponentOwner)
        {
            mShip = ship;
            mHangarBay = hangar;

            mSlots = new Dictionary<string, DrawableObject> (3);
            mSlotHighlights = new Dictionary<DrawableObject, Sprite>();

            // Slot size is 10% of the viewport's smaller side, rounded; 1280x720 gives 72x72.
            var safeArea = Configuration.DefaultViewport.Bounds;
            safeArea.Width = safeArea.Width > safeArea.Height
                                 ? safeArea.Height
                                 : safeArea.Width;
            safeArea.Width = (int)Math.Round(safeArea.Width * 0.1f);
            safeArea.Height = safeArea.Width;

            mCentreSprite = new Sprite(ship.SpritePath, this, 0.1f);
            mCentreSprite.Rotation = RotationSpeed;
            // Fits the ship sprite into one slot box, takes the smaller axis so it scales
            // uniformly, triples it and caps it at 3. A 48x24 source gives (1.5, 3), then 1.5,
            // then 4.5, capped to 3.
            mCentreSprite.Scale = new Vector2(safeArea.Width, safeArea.Height) /
                                  new Vector2(mCentreSprite.Source.Width, mCentreSprite.Source.Height);
            mCentreSprite.Scale = new Vector2(mCentreSprite.Scale.X < mCentreSprite.Scale.Y
                                                  ? mCentreSprite.Scale.X
                                                  : mCentreSprite.Scale.Y) * 3;
            mCentreSprite.Scale = new Vector2(mCentreSprite.Scale.X > 3
                                                  ? 3
                                                  : mCentreSprite.Scale.X);
            mCentreSprite.Offset = new Vector2(Bounds.Width, Bounds.Height) * 0.5f;
            AttachComponent(mCentreSprite);

            // The radius is half the larger side of the bounds, so slots can overhang the shorter
            // side; CalculateBounds leaves a margin for this.
            mRadius = Bounds.Width > Bounds.Height
                          ? Bounds.Width
                          : Bounds.Height;
            mRadius *= 0.5f;

            // mRadius and mCentre have to be set before RefreshFitting runs, because CreateSlot
            // places every slot from them.
            mCentre = new Vector2(Bounds.Left, Bounds.Top) + new Vector2(Bounds.Width, Bounds.Height) * 0.5f;

            // The data display takes the right third of the title-safe area. It starts two
            // big-font lines below position and stops above the controls strip.
            safeArea = Configuration.DefaultViewport.TitleSafeArea;
            safeArea.Width = (int)Math.Round(safeArea.Width / 3.0f);
            safeArea.X = Configuration.DefaultViewport.TitleSafeArea.Right - safeArea.Width;
            safeArea.Y = (int)Math.Round(position.Y + FontManager.GetFont(@"Consolas").Big.LineSpacing * 2);

            safeArea.Height = Configuration.DefaultViewport.TitleSafeArea.Bottom - GetControlsBounds().Height -
                              safeArea.Top;

            mDataDisplay = new Data_Display(safeArea, hangar.ComponentOwner);
            AttachComponent(mDataDisplay);

            RefreshFitting();
        }

        #endregion

        #region Properties (2)

        /// <summary>
        /// Typed as RootMenu; every owner call here (Player, Game, Add/RemoveGameObject) goes
        /// through it.
        /// </summary>
        private RootMenu ComponentOwner
        {
            get { return base.ComponentOwner; }
            set { base.ComponentOwner = value; }
        }

        public ActiveShipData Ship
        {
            get { return mShip; }
        }

        #endregion

        #region Methods (11)

        protected override void Initialise()
        {
            mActiveColour = Color.White;
            mInactiveColour = Color.Gray;

            base.Initialise();

            // Only a StationMenu owner gets change and strip. Any other owner gets B/Escape alone,
            // which destroys this submenu rather than the hangar button menu.
            if (ComponentOwner is StationMenu)
            {
                //change equipment
                AddEvent(Buttons.A, Keys.None, GamePadManager.MouseButton.Left, () =>
                {
                    if (EnterEquipmentMenu() && ComponentOwner.Player.IsMasterPlayer())
                        SoundManager.PlaySoundEffect(@"click");
                }
                    );

                // Back at a station closes the whole hangar button menu, not just this view.
                AddEvent(Buttons.B, Keys.Escape, null, () => mHangarBay.Destroy());

                //strip equipment
                AddEvent(Buttons.Y, Keys.None, GamePadManager.MouseButton.Right, () =>
                {
                    if (StripFitting(null) && ComponentOwner.Player.IsMasterPlayer())
                        SoundManager.PlaySoundEffect(@"click");
                }
                    );
            }
            else
            {
                AddEvent(Buttons.B, Keys.Escape, null, () => Destroy());
            }

            // Each hint row pairs words with colours by index, so the two lists in a pair must
            // grow together. Non-station owners end up with empty rows.
            var controls = new List<string>();
            var controlsColour = new List<Color>();
            var altControls = new List<string>();
            var altControlsColour = new List<Color>();

            if (ComponentOwner is StationMenu)
            {
                controls.AddRange(new[] { @"Left-Click", @"or" });
                controlsColour.AddRange(new[] { Color.Green, Color.White });
                altControls.AddRange(new[] { @"Right-Click", @"or" });
                altControlsColour.AddRange(new[] { Color.Yellow, Color.White });

                controls.AddRange(new[] { @"A-Button", @"to Change" });
                controlsColour.AddRange(new[] { Color.Green, Color.White });
                altControls.AddRange(new[] { @"Y-Button", @"to Remove" });
                altControlsColour.AddRange(new[] { Color.Yellow, Color.White });
            }

            SetControls(new[] { altControls.ToArray(), controls.ToArray() },
                        new[] { altControlsColour.ToArray(), controlsColour.ToArray() });
        }

        protected override void Update(float delta)
        {
            // Focus is recomputed every frame. When the angle is NaN, focus stays cleared and the
            // data display keeps its previous item.
            mCurrentFocus = null;

            DrawableObject focus = null;
            float rotation = GetFocusFromCentre();

            if (!float.IsNaN(rotation))
            {
                // Turns the ship toward the pointer with a lerp factor of 2π per second, so it
                // catches up within a fraction of a second.
                mCentreSprite.Rotation = Tools.LerpAngle(mCentreSprite.Rotation, rotation, MathHelper.TwoPi * delta);
                focus = GetFocusObject(rotation);

                // Maps the focused object back to its slot name so GetEquipment can resolve the
                // fitted item. An empty slot yields null, and the display then falls back to the
                // ship.
                foreach (var slot in mSlots.Keys)
                {
                    if (mSlots[slot] == focus)
                        mCurrentFocus = GetEquipment(slot);
                }

                mDataDisplay.ItemFocus = mCurrentFocus ?? mShip;

                if (focus != null)
                {
                    mSlotHighlights[focus].Fade = 1f;
                    focus.RenderComponent.SetColour(mActiveColour);
                    StartRotatingObject(focus, delta);
                }
            }

            base.Update(delta);

            // Every slot but the focused one is dimmed to 0.25 and keeps spinning at quarter
            // speed.
            foreach (var slot in mSlots.Values)
            {
                if (slot != focus)
                {
                    mSlotHighlights[slot].Fade = 0.25f;
                    slot.RenderComponent.SetColour(mInactiveColour);
                    StopRotatingObject(slot, delta);
                }
            }
        }

        protected override void Draw(SpriteBatch renderer)
        {
            Rectangle texSourceRect = Rectangle.Empty;
            Texture2D underlay = TextureManager.GetSpriteData(@"filled_circle", out texSourceRect, out texSourceRect);
            // Half-transparent backdrop disc over the bounds, with the ring drawn around it.
            renderer.Draw(underlay, Bounds, texSourceRect, Tools.PremultiplyAlpha(DrawManager.SpaceColour, 0.5f));

            DrawManager.DrawCircle(renderer, underlay, Tools.PremultiplyAlpha(DrawManager.SpaceColour, 1f), Width, mCentre,
                                   mRadius, 3f * MathHelper.PiOver2,MathHelper.PiOver4, false, texSourceRect);

            underlay = TextureManager.GetSpriteData(@"fuzzy_circle", out texSourceRect, out texSourceRect);
            int thickness = (int) Math.Round(Width*0.5f);

            float maxAngle = MathHelper.Pi*1.25f;
            float angle = RotationSpeed;

            // Multiplying by Vector2.One changes nothing, so rad is half the sprite's diagonal
            // plus 16. A 96x72 sprite gives (48,36), length 60, so rad is 76.
            float rad = (Vector2.One*new Vector2(mCentreSprite.GetBounds().Width*0.5f, mCentreSprite.GetBounds().Height*0.5f)).Length() + 16;
            float scale = 1f;

            //draw armour strength
            foreach (var equipData in mShip.ForEachEquipment())
            {
                // Only the first ArmourData in the fitting is drawn; the break stops the search
                // there.
                if(!(equipData is ArmourData))
                    continue;

                var armour = (ArmourData) equipData;
                // Health fraction scales the arc: full armour spans angle = π/2, and half armour
                // spans π/4.
                scale = armour.CurrentHealth/armour.GetHealth(ComponentOwner.Player.Player);

                DrawManager.DrawCircle(renderer, underlay,
                    DataManager.GetItemColour(typeof (ArmourData)), thickness, mCentre, rad, angle*scale, maxAngle, true,
                    texSourceRect);
                break;
            }

            //draw ship health/hull
            rad -= thickness;
            scale = mShip.CurrentHull/mShip.Hull;

            // Black is drawn first with alpha blending, then the health colour is drawn additively
            // over it. Blending is restored at the end so base.Draw renders children normally.
            renderer.GraphicsDevice.BlendState = BlendState.AlphaBlend;
            DrawManager.DrawCircle(renderer, underlay,
                    Color.Black, thickness, mCentre, rad, angle * scale * 0.5f, maxAngle, true,
                    texSourceRect);

            renderer.GraphicsDevice.BlendState = BlendState.Additive;
            DrawManager.DrawCircle(renderer, underlay,
                    DataManager.GetItemColour(typeof(HealthData)), thickness, mCentre, rad, angle * scale * 0.5f, maxAngle, true,
                    texSourceRect);

            renderer.GraphicsDevice.BlendState = BlendState.AlphaBlend;

            base.Draw(renderer);
        }

        private bool EnterEquipmentMenu()
        {
            Type equipmentType = null;

            // mCurrentFocus is only set for filled slots, so an empty slot is found again from the
            // current angle and its type is taken from the slot name.
            if (mCurrentFocus == null)
            {
                DrawableObject focus = GetFocusObject(GetFocusFromCentre());

                if (focus == null)
                    return false;

                foreach (var key in mSlots.Keys)
                {
                    if (mSlots[key] != focus)
                        continue;

                    equipmentType = GetEquipmentType(key);
                    break;
                }
            }
            else
                equipmentType = mCurrentFocus.GetType();

            var sendData = new List<ItemData>();

            foreach (var data in ComponentOwner.Player.Player.ForEachItem())
            {
                if (Tools.CheckTypeIsSubClassOf(equipmentType, data.GetType()))
                    sendData.Add(data);
            }
            
            // With no candidate items nothing opens, and false suppresses the click sound.
            if (sendData.Count <= 0)
                return false;

            // The list runs from the hangar menu's left edge, below its controls, to the start of
            // the right third where the data display sits.
            var bounds = Configuration.DefaultViewport.TitleSafeArea;
            bounds.Y = mHangarBay.Bounds.Top + GetControlsBounds().Height;
            bounds.X = mHangarBay.Bounds.Left;
            bounds.Width = (Configuration.DefaultViewport.TitleSafeArea.Right - bounds.Left) -
                           (int) Math.Round(Configuration.DefaultViewport.TitleSafeArea.Width / 3.0f);
            bounds.Height = Configuration.DefaultViewport.TitleSafeArea.Bottom - bounds.Top;

            var equipment_display = new List_Display(ComponentOwner, ButtonMenu.ConvertTo2DArray(sendData.ToArray()),
                                                     bounds, Text.TextAlignment.Left | Text.TextAlignment.Top,
                                                     FontManager.GetFont(@"Arial_Standard").Big);
            equipment_display.AddEvent(Buttons.B, Keys.Escape, null, () => equipment_display.Destroy());

            var controls = new List<string>();
            var controlsColour = new List<Color>();

            controls.AddRange(new[]{@"Left-Click", @"or"});
            controlsColour.AddRange(new[] { Color.Green, Color.White });
            controls.AddRange(new[]{@"A-Button", @"to Equip"});
            controlsColour.AddRange(new[] { Color.Green, Color.White });

            equipment_display.SetControls(new[] { controls.ToArray() }, new[] { controlsColour.ToArray() });

            // A second data display with the same bounds rides on the list and starts on the first
            // candidate.
            var data_display = new Data_Display(mDataDisplay.Bounds, ComponentOwner);
            equipment_display.AttachComponent(data_display);
            data_display.ItemFocus = sendData[0];

            //display it
            ComponentOwner.RemoveGameObject(mHangarBay);
            ComponentOwner.AddGameObject(equipment_display);

            // Activation fits whatever item the list's display is showing, replacing what
            // mCurrentFocus holds at that moment. Success closes the list; a failed attribute
            // check beeps and leaves it open.
            equipment_display.OnButtonActivated += (sender, args) =>
            {
                var itemData = data_display.ItemFocus as ItemData;

                if(StripFitting(itemData))
                {
                    if (ComponentOwner.Player.IsMasterPlayer())
                        SoundManager.PlaySoundEffect(@"construction");

                    sender.Destroy();
                }
                else
                {
                    if (ComponentOwner.Player.IsMasterPlayer())
                        SoundManager.PlaySoundEffect(@"beep");
                }
            };

            equipment_display.OnChangeFocus += (sender, args) =>
                                               data_display.ItemFocus = ((List_Display) sender).GetItem(args.X, args.Y);

            // Restores the hangar menu and re-applies thumbnails from the current fitting.
            equipment_display.Exiting += (a, b) =>
            {
                ComponentOwner.RemoveGameObject(equipment_display);
                ComponentOwner.AddGameObject(mHangarBay);

                PopulateEquipmentSlots();
            };

            return true;
        }

        /// <summary>
        /// Moves the focused item back to the player's inventory, then fits the replacement if the
        /// player's attribute check allows it. Returns true if either step happened; a replacement
        /// that fails the check leaves the slot as it is and returns false.
        /// </summary>
        private bool StripFitting(ItemData replacement)
        {
            // The attribute check runs before any change, so a rejected replacement leaves both
            // ship and inventory untouched.
            if (replacement != null && !ComponentOwner.Player.Player.CheckAttribute(replacement))
                return false;

            // With a null replacement (the Y button), the focused item is only stripped back to
            // inventory.
            if (mCurrentFocus != null)
            {
                mShip.RemoveEquipment(mCurrentFocus);
                ComponentOwner.Player.Player.AddItem(mCurrentFocus);
            }

            if (replacement != null)
            {
                ComponentOwner.Player.Player.RemoveItem(replacement);
                mShip.AddEquipment(replacement);
            }

            // When there is no replacement and the slot is empty, nothing changed, so the slots
            // are not rebuilt and false suppresses the sound.
            if (replacement != null || mCurrentFocus != null)
            {
                RefreshFitting();
                return true;
            }

            return false;
        }

        public void LaunchSelectedShip()
        {
            // A successful undock removes the owning menu from the game's components and disposes
            // it. The return then skips the beep that every other outcome plays for the master
            // player.
            if (ComponentOwner.Player.CanUndock(mShip))
            {
                if (ComponentOwner.Player.Undock(mShip))
                {
                    ComponentOwner.Game.Components.Remove(ComponentOwner);
                    ComponentOwner.Dispose();
                    return;
                }
            }

            if (ComponentOwner.Player.IsMasterPlayer())
                SoundManager.PlaySoundEffect(@"beep");
        }

        private ItemData GetEquipment(string name)
        {
            int position = 0;
            Type type = GetEquipmentType(name);

            // Weapon slots carry their index after the underscore. "Weapon_2" gives position 2,
            // which returns the third weapon in ForEachEquipment order. Other slots use position
            // 0, which returns the first match.
            if (name.Contains("Weapon"))
                position = int.Parse(name.Split('_')[1]);

            int countTally = 0;

            foreach (var equipment in mShip.ForEachEquipment())
            {
                if (!Tools.CheckTypeIsSubClassOf(type, equipment.GetType())) continue;

                if (countTally >= position)
                    return equipment;

                countTally++;
            }

            return null;
        }

        private void RefreshFitting()
        {
            var slotSize = Configuration.DefaultViewport.Bounds;
            slotSize.Width = slotSize.Width > slotSize.Height
                                 ? slotSize.Height
                                 : slotSize.Width;
            slotSize.Width = (int) Math.Round(slotSize.Width*0.1f);
            slotSize.Height = slotSize.Width;

            // Diagonal over circumference times 2π reduces to diagonal / radius, the angle one
            // slot's diagonal spans on the rim. A 72 slot on radius 300 gives 101.8/300 ≈ 0.339
            // rad, or about 0.424 after the 1.25 spacing.
            float gap = (float) Math.Sqrt(Math.Pow(slotSize.Width, 2) + Math.Pow(slotSize.Height, 2)) /
                        (MathHelper.TwoPi * mRadius) * MathHelper.TwoPi;
            gap *= 1.25f;

            //create centre items.
            var centreEquipment = new[] {"Shield", "Armour", "Engine"};
            // The three centre slots step forward from π - 1.75 gaps. Weapon slots step backward
            // from 1.75 gaps, so the two groups sit on opposite sides.
            var rotation = MathHelper.Pi - gap * 1.75f;

            for (int index = 0; index < centreEquipment.Length; index++)
            {
                // Slot positions are passed relative to this menu's Position; CreateSlot adds
                // Position back when it creates a slot.
                CreateSlot(slotSize, rotation, mCentre - Position, centreEquipment[index], centreEquipment[index][0],
                           DataManager.GetItemColour(GetEquipmentType(centreEquipment[index])));

                rotation += gap;
            }

            //create weapon formation.
            rotation = gap*1.75f;

            for (int index = 0; index < mShip.MaxWeapons; index++)
            {
                // Weapon slots are labelled with their number, counted from 1.
                CreateSlot(slotSize, rotation, mCentre - Position, @"Weapon_" + index, (char) ('1' + index),
                           DataManager.GetItemColour(typeof (WeaponData)));

                rotation -= gap;
            }

            PopulateEquipmentSlots();
        }

        private void CreateSlot (Rectangle size, float rotation, Vector2 centre, string name, char character,
                                 Color colour)
        {
            // Rotating the unit vector (0,1) by rotation - π, scaling by mRadius and offsetting by
            // centre places the slot on the rim at that angle.
            Vector2 newPosition = Vector2.TransformNormal(new Vector2(0, 1), Matrix.CreateRotationZ(rotation - MathHelper.Pi));
            newPosition *= mRadius;
            newPosition += centre;

            // Slots past a quarter turn have their backdrop sprite turned half a turn further.
            if (rotation > RotationSpeed)
                rotation += MathHelper.Pi;

            DrawableObject slot;

            // An existing slot object is reused, so the same key stays in mSlots and in
            // mSlotHighlights across refreshes.
            if (mSlots.ContainsKey(name))
                slot = mSlots[name];
            else
            {
                slot = new DrawableObject(newPosition + Position, ComponentOwner);
                mSlots.Add(name, slot);
                AttachComponent(slot);
            }

            var diagonal = (float) Math.Sqrt(Math.Pow(size.Width, 2) + Math.Pow(size.Height, 2));
            var circle = new Sprite(@"filled_circle", slot, 0.5f);
            // The backdrop circle is scaled to the slot's diagonal, so the square slot box fits
            // inside it.
            circle.Scale = new Vector2(diagonal) /
                           new Vector2(circle.Source.Width, circle.Source.Height);
            circle.Rotation = rotation;
            circle.SetColour(DrawManager.SpaceColour);
            slot.AttachComponent(circle);


            // Two dashed outlines at 1.3x the backdrop size, one in backdrop colour and one in the
            // item colour turned half a turn. Only the item-coloured one becomes the highlight.
            var colours = new[] {circle.Colour, colour};
            var circleOutlines = new Sprite[colours.Length];

            for (int index = 0; index < colours.Length; index++)
            {
                circleOutlines[index] = new Sprite(@"dashed_circle", slot, 0.51f);
                circleOutlines[index].SetColour(colours[index]);
                circleOutlines[index].Rotation += MathHelper.Pi * index;
                circleOutlines[index].Scale = new Vector2(circle.GetBounds().Width, circle.GetBounds().Height) * 1.3f /
                                              new Vector2(circleOutlines[index].Source.Width,
                                                          circleOutlines[index].Source.Height);
                slot.AttachComponent(circleOutlines[index]);
            }

            circleOutlines[1].Fade = 0.25f;

            // Remove before Add replaces the highlight for a reused slot; Add alone throws on a
            // duplicate key.
            mSlotHighlights.Remove(slot);
            mSlotHighlights.Add(slot, circleOutlines[1]);

            var text = new Text(FontManager.GetFont(@"Spaceworm_Title").Small, character.ToString(), slot, 1f);
            text.SetColour(Color.Gray);
            text.SetAlignment(Text.TextAlignment.Centre);

            // The slot's letter is its render component until PopulateEquipmentSlots puts in a
            // thumbnail. GetFocusObject measures whichever is set.
            slot.RenderComponent = text;
        }

        private float GetFocusFromCentre()
        {
            var pad = GamePadManager.Player[(int) ComponentOwner.Player.PlayerIndex];

            // A deflected left thumbstick takes priority. Otherwise the mouse is mapped from
            // back-buffer space into the player's viewport and aimed from mCentre.
            if (pad.ThumbSticks.Left != Vector2.Zero)
                return Tools.Vector2ToRadians(pad.ThumbSticks.Left);

            var pixelPosition = GamePadManager.GetRelativeMousePosition(
                new Rectangle(0, 0, SalvagerGame.GraphicsDeviceManager.PreferredBackBufferWidth,
                              SalvagerGame.GraphicsDeviceManager.PreferredBackBufferHeight),
                ComponentOwner.Player.Viewport.Bounds);

            Vector2 direction = new Vector2(pixelPosition.X, pixelPosition.Y) - mCentre;
            return Tools.Vector2ToRadians(direction);
        }

        private DrawableObject GetFocusObject(float rotation)
        {
            foreach (var slot in mSlots.Values)
            {
                float rot = Tools.Vector2ToRadians(slot.Position - mCentre);
                // The hit window is half the render component's diagonal turned into an angle
                // (half diagonal / mRadius). A 54x54 thumbnail on radius 300 gives about 0.127 rad
                // either side.
                float threshold = (float) Math.Sqrt(Math.Pow(slot.RenderComponent.GetBounds().Width, 2) +
                                                    Math.Pow(slot.RenderComponent.GetBounds().Height, 2))*0.5f;
                
                threshold /= MathHelper.TwoPi*mRadius;
                threshold *= MathHelper.TwoPi;

                // Both bounds are strict, and the first slot in dictionary order whose window
                // contains the angle wins.
                if(rotation <= rot - threshold || rotation >= rot + threshold)
                    continue;

                return slot;
            }
            return null;
        }

        private void PopulateEquipmentSlots()
        {
            int weapPosition = 0;
            var texPath = string.Empty;
            var targetSlot = string.Empty;

            // Weapons are numbered in ForEachEquipment order, the same order GetEquipment counts
            // in, so thumbnail and data agree.
            foreach (var equipment in mShip.ForEachEquipment())
            {
                targetSlot = string.Empty;
                texPath = DataManager.GetThumbnail(equipment);

                if (equipment is ShieldData)
                    targetSlot = "Shield";
                else if (equipment is ArmourData)
                    targetSlot = "Armour";
                else if (equipment is EngineData)
                    targetSlot = "Engine";
                else if (equipment is WeaponData)
                {
                    targetSlot = @"Weapon_" + weapPosition;
                    weapPosition++;
                }

                if (string.IsNullOrEmpty(targetSlot))
                    continue;

                // The first Sprite on the slot is its backdrop circle. The thumbnail is fitted
                // uniformly to it at 75% and replaces the letter. A 100x100 backdrop and a 64x32
                // thumbnail give min(1.56, 3.13) x 0.75 ≈ 1.17.
                var substitute = new Sprite(texPath, mSlots[targetSlot], 0.5f);
                substitute.Rotation = 0;

                foreach (var template in mSlots[targetSlot].ForEachComponent<Sprite>())
                {
                    substitute.Scale = new Vector2(template.GetBounds().Width/(float) substitute.GetBounds().Width,
                                                   template.GetBounds().Height/(float) substitute.GetBounds().Height);
                    substitute.Scale = new Vector2(substitute.Scale.X < substitute.Scale.Y
                                                       ? substitute.Scale.X
                                                       : substitute.Scale.Y)*0.75f;
                    mSlots[targetSlot].RenderComponent = substitute;
                    break;
                }
            }
        }

        private Type GetEquipmentType(string name)
        {
            switch (name)
            {
                case @"Engine":
                    return typeof (EngineData);
                case @"Armour":
                    return typeof(ArmourData);
                case @"Shield":
                    return typeof (ShieldData);
            }

            // Any name not listed, including every "Weapon_n", maps to WeaponData.
            return typeof (WeaponData);
        }

        private void StartRotatingObject(DrawableObject obj, float delta)
        {
            float rotSpeed = RotationSpeed * delta;
            // Lerping toward a quarter turn ahead keeps the object spinning each frame rather than
            // settling. Non-text components are counter-rotated so thumbnails stay upright.
            obj.Rotation = Tools.LerpAngle(obj.Rotation, obj.Rotation + RotationSpeed, rotSpeed);

            if (!(obj.RenderComponent is Text))
                obj.RenderComponent.Rotation = -obj.Rotation;
        }

        private void StopRotatingObject(DrawableObject obj, float delta)
        {
            // Unfocused slots keep spinning at a quarter of the focused rate.
            StartRotatingObject(obj, delta*0.25f);
        }

        #endregion

        private static Rectangle CalculateBounds(Vector2 position, Point dimensions)
        {
            var slotSize = Configuration.DefaultViewport.Bounds;
            slotSize.Width = slotSize.Width > slotSize.Height
                                 ? slotSize.Height
                                 : slotSize.Width;
            slotSize.Width = (int)Math.Round(slotSize.Width * 0.1f);
            slotSize.Height = slotSize.Width;

            var bounds = Rectangle.Empty;

            // The inset is 32 plus 1.5 slot sizes, split evenly on each side. For a 72 slot the
            // buffer is 140, so bounds start 70 in and are 140 smaller, which leaves room for
            // slots on the rim.
            var buffer = 32 + (int)Math.Round(slotSize.Width * 1.5f);
            bounds.X = (int)Math.Round(position.X + buffer*0.5f);
            bounds.Y = (int)Math.Round(position.Y + buffer*0.5f);
            bounds.Width = dimensions.X - buffer;
            bounds.Height = dimensions.Y - buffer;

            return bounds;
        }
    }
}
