/*
 * Text that shows a loading message followed by animated dots, centred in the given bounds and
 * rewritten on every update.
 */
using Microsoft.Xna.Framework;
using SpaceSalvagerBeta.Components;
using SpaceSalvagerBeta.Managers;
using SpaceSalvagerBeta.Objects.Menus.Menu_Items;
using SpaceSalvagerBeta.Utilities;

namespace SpaceSalvagerBeta.Objects.Menus
{
    public class Loading_Display : TextObject
    {
        private string mText;

        public Loading_Display(string text, Rectangle bounds, SalvagerComponent owner)
            : base(text, FontManager.GetFont("Jaldevia_Title").Big, 1f, Vector2.Zero, owner)
        {
            mText = text;

            // Centring uses the width of the text plus three dots, so the text does not shift as
            // the dots change. Bounds of 800×600 with a measured 200×40 give (300, 280).
            Position = (new Vector2(bounds.Width, bounds.Height) - RenderComponent.Font.MeasureString(text + "...")) * 0.5f;
        }

        protected override void Update(float delta)
        {
            base.Update(delta);

            RenderComponent.SetText(mText + DrawManager.GetLoadingDots());
        }
    }
}
