/*
 * Ship equipment whose only effect is to set the owning ship's Power when it is attached. The
 * output comes from the template, looked up for the controlling player when the ship has a player
 * controller. Update does nothing, so the output is fixed at attach time.
 */
using Microsoft.Xna.Framework;

using SpaceSalvagerBeta.Objects.Data.Ships.Modules;
using SpaceSalvagerBeta.Objects.Ships.Controllers.PlayerControllers;
using SpaceSalvagerBeta.Objects.Ships.Ships;

namespace SpaceSalvagerBeta.Objects.Ships.Modules
{
    public class Engine : Equipment
    {
        private float mEngineOutput;

        public float EngineOutput
        { get { return mEngineOutput; } }

        public override SpaceShip Owner
        {
            get
            {
                return base.Owner;
            }
            set
            {
                // The base setter must run first, because the null check and GetController read
                // the new Owner.
                base.Owner = value;
                if (Owner != null)
                {
                    PlayerController controller = Owner.GetController() as PlayerController;
                    // Non-player controllers pass null to GetOutput. Clearing Owner to null leaves
                    // the previous ship's Power unchanged.
                    Owner.Power = (TemplateData as EngineData).GetOutput(controller != null ? controller.Player.Player : null);
                }
            }
        }

        public Engine(EngineData template) : base(template)
        {
            // mEngineOutput is only set here, so EngineOutput always reflects the no-player
            // output.
            mEngineOutput = template.GetOutput(null);    // Init output without player for now
        }

        protected override void Update(float delta)
        {
        }
    }
}
