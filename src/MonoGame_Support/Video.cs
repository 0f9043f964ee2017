/*
 * Loads a MonoGame video asset through the given ContentManager once, at construction, and exposes
 * that loaded object read-only through VideoFile; nothing is reloaded or swapped afterwards.
 */
using System;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace SpaceSalvagerBeta.MonoGame_Support
{
    public class Video : IDisposable
    {
        private global::Microsoft.Xna.Framework.Media.Video mVideo;
        public global::Microsoft.Xna.Framework.Media.Video VideoFile { get { return mVideo; } }

        public Video(string path, ContentManager content)
        {
            mVideo = content.Load<global::Microsoft.Xna.Framework.Media.Video>(path);
        }

        public void Dispose()
        {
        }
    }
}
