// Stand-in for Nuclex.Input's InputManager: the game pads, read through MonoGame's GamePad.
using Microsoft.Xna.Framework;
using Nuclex.Input.Devices;

namespace Nuclex.Input
{
	public class InputManager
	{
		private readonly IGamePad[] mGamePads = new IGamePad[4];

		public InputManager()
		{
			for (int i = 0; i < mGamePads.Length; ++i)
				mGamePads[i] = new XnaGamePad((PlayerIndex)i);
		}

		public void Update()
		{
			foreach (IGamePad pad in mGamePads)
				pad.Update();
		}

		public IGamePad GetGamePad(PlayerIndex playerIndex)
		{
			return mGamePads[(int)playerIndex];
		}
	}
}
