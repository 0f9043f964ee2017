// A sign-in and store stand-in for XNA 4's Microsoft.Xna.Framework.GamerServices, written from
// this game's calls. Nobody signs in here.
namespace Microsoft.Xna.Framework.GamerServices
{
	/// <summary>
	/// A player profile; the game only holds on to one.
	/// </summary>
	public abstract class Gamer
	{
	}
}
