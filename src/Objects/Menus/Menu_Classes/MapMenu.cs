using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace SpaceSalvagerBeta.Objects.Menus.Menu_Classes
{
    /// <summary>
    /// Base of the map screens: a sparse grid of icons, most cells empty. B or Escape closes the
    /// map.
    /// </summary>
    public class MapMenu : ButtonMenu
    {
        /// <summary>
        /// The colour of the icons that do not have the focus.
        /// </summary>
        public Color InactiveColour
        {
            get { return Color.Gray; }
        }

        public MapMenu(Rectangle bounds, RootMenu owner)
            : base(bounds, owner)
        {
        }

        protected override void Initialise()
        {
            base.Initialise();

            AddEvent(Buttons.B, Keys.Escape, null, () => Destroy());
        }
    }
}
