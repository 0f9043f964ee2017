/*
 * Puts the MonoGame video player behind the game's own class. Volume, state, playback and the
 * current frame texture go straight through to one inner player, which is created at construction.
 * Play takes the game's Video object and hands its inner video file to that player.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;

namespace SpaceSalvagerBeta.MonoGame_Support
{
    public class VideoPlayer : IDisposable
    {
        #region Variables

        private Microsoft.Xna.Framework.Media.VideoPlayer mPlayer;

        #endregion

        #region Properties

        public float Volume
        {
            get { return mPlayer.Volume; }
            set { mPlayer.Volume = value; }
        }
        public MediaState State
        {
            get { return mPlayer.State; }
        }

        #endregion

        #region Constructors
        
        public VideoPlayer()
        {
            mPlayer = new Microsoft.Xna.Framework.Media.VideoPlayer();
        }

        #endregion

        #region[Core Methods]

        public void Play(Video video)
        {
            // Play reads the file held by the game's Video object, so a null video throws here.
            mPlayer.Play(video.VideoFile);
        }
        public void Stop()
        {
            mPlayer.Stop();
        }
        public void Dispose()
        {
            
        }
        public Texture2D GetTexture()
        {
            return mPlayer.GetTexture();
        }

        #endregion
    }
}
