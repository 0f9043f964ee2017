/*
 * Magazine-fed weapon whose state is derived entirely from RefireTimer. Each shot uses one round.
 * After the last round, the timer is set to reload time plus ROF and the magazine refills at once.
 * While the timer is above ROF the weapon reports "Collecting Mass", between 0 and ROF "Loading
 * Mass", and otherwise "Ready". The HUD progress fraction switches on that state, and shot sprites
 * are scaled from the owner's bounding box.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using SpaceSalvagerBeta.Objects.Data.Ships.Modules.Weapons;
using SpaceSalvagerBeta.Objects.GameObjects;
using SpaceSalvagerBeta.Objects.RenderObjects;
using SpaceSalvagerBeta.Objects.Ships.Controllers;
using SpaceSalvagerBeta.Objects.Ships.Controllers.PlayerControllers;
using SpaceSalvagerBeta.Objects.Ships.Shots;
using SpaceSalvagerBeta.Managers;

namespace SpaceSalvagerBeta.Objects.Ships.Modules.Weapons
{
    public class MassDriver : Weapon
    {
        private int mCurrentMagazineSize;
        public int CurrentMagazineSize
        { get { return mCurrentMagazineSize; } }

        public MassDriverData TemplateData
        { get { return base.TemplateData as MassDriverData; } }

        public MassDriver(MassDriverData template)
            : base(500f, template, "mass_driver")
        {
            mCurrentMagazineSize = TemplateData.MagazineCapacity;
        }

        public override float GetPercentageState()
        {
            switch (GetState())
            {
                case "Collecting Mass":
                    // Only reached while the timer is above ROF. For example, reload 3, ROF 1 and
                    // timer 3 give 1 − 3/4 = 0.25, rising toward 3/4 as the timer falls to ROF.
                    return 1 - RefireTimer / (GetReloadTime() + GetROF());
                default:
                    // Rounds remaining over capacity, so 3 of 10 gives 0.3.
                    return (float)mCurrentMagazineSize / (float)TemplateData.MagazineCapacity;
            }
        }
        protected override void Firing()
        {
            mCurrentMagazineSize--;
            // The magazine is refilled together with starting the reload, so the count never stays
            // at zero after Firing. With a capacity of 1, every shot starts a reload.
            if (mCurrentMagazineSize <= 0)
            {
                RefireTimer = GetReloadTime() + GetROF();
                mCurrentMagazineSize = TemplateData.MagazineCapacity;

                SoundManager.PlayRandomSoundEffect("clink_0", "clink_1", "clink_2");
            }
        }

        protected override GameObject GetShot()
        {
            Sprite shotSprite = new Sprite(TemplateData.SpritePath, null, Owner.RenderComponent.Depth,
                                            Vector2.One, Color.White, SpriteEffects.None, 0);


            Rectangle spriteBounds = shotSprite.GetBounds();
            Rectangle ourBounds = Owner.GetBoundingBox();
            // Both sizes use the smaller side, so the shot scales to half of the owner's narrower
            // dimension. For example, an owner of 64×40 and a sprite of 16×32 give 40/16·0.5 =
            // 1.25.
            float spriteFactor = spriteBounds.Width < spriteBounds.Height ? spriteBounds.Width : spriteBounds.Height;
            float bounderyFactor = ourBounds.Width < ourBounds.Height ? ourBounds.Width : ourBounds.Height;

            shotSprite.Scale = new Vector2(bounderyFactor / spriteFactor) * 0.5f;

            Shot shot = new Shot(this.Speed, TemplateData, Owner, shotSprite);

            return shot;
        }

        public override string GetState()
        {
            // The above-ROF test must come first, since any timer above ROF is also above zero.
            if (RefireTimer > GetROF())
            {
                return "Collecting Mass";
            }
            else if (RefireTimer > 0)
            {
                return "Loading Mass";
            }
            return "Ready";             
        }

        public override Color GetHUDColour()
        {
            return base.GetHUDColour();
        }

        #region Accessors
        public bool IsReloading()
        {
            // The magazine refills at once, so the reload is the part of RefireTimer above ROF.
            return RefireTimer > GetROF();
        }

        private float GetReloadTime()
        {
            PlayerController controller = Owner.GetController() as PlayerController;
            // Reload time depends on the controlling player. Ships without a player controller
            // pass null.
            return TemplateData.GetReloadTime(controller != null ? controller.Player.Player : null);
        }
        #endregion
    }
}
