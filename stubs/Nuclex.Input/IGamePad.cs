// Stand-in for Nuclex.Input's game pad device: its state is MonoGame's GamePad.GetState, taken
// once per Update.
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Nuclex.Input.Devices
{
	public interface IGamePad
	{
		void Update();
		GamePadState GetState();
	}

	internal class XnaGamePad : IGamePad
	{
		private readonly PlayerIndex mPlayerIndex;
		private GamePadState mState;

		public XnaGamePad(PlayerIndex playerIndex)
		{
			mPlayerIndex = playerIndex;
		}

		public void Update()
		{
			mState = GamePad.GetState(mPlayerIndex);
		}

		public GamePadState GetState()
		{
			return mState;
		}
	}
}
