/*
 * Plays one-shot effects at the effects volume and fades looping music in and out as the number of
 * visible pirates changes. SetPiratesVisible sends every tracked music instance toward silence and
 * adds or retargets the track for the new state. Update then moves each tracked volume toward its
 * target every frame and drops an entry once the volume reaches that target. Update also counts
 * down a stinger timer, and a NaN timer pauses stingers. Load must run before any other member.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using SpaceSalvagerBeta.Objects.Miscellaneous;
using SpaceSalvagerBeta.Utilities;
using System.Collections.Generic;
using System.IO;
namespace SpaceSalvagerBeta.Managers
{
    public static class SoundManager
	{
		private const float FadeTime = 1/3f;

		public const int HighActionPirateCount = 3;

		private static int mVisiblePirates = 0;

		private static SalvagerGame mGame;

		private static float mMusicVolume,mEffectsVolume;

		private static Dictionary<string,SoundEffect> mSoundEffects;
		private static Dictionary<string,SoundEffectInstance> mMusic;

		private static SoundEffect[] mMusicStingers;

		private static float mStingerAlarm;

		/// <summary>
		/// A struct, so the list holds copies: retargeting writes a new SoundEffector back at its
		/// index rather than changing TargetVolume in place.
		/// </summary>
		private struct SoundEffector
		{
			private SoundEffectInstance mSoundEffect;
			private float mTargetVolume;

			public SoundEffectInstance SoundEffect{get{return mSoundEffect;}}
			public float TargetVolume{get{return mTargetVolume;}set{mTargetVolume = value;}}
			
			/// <summary>
			/// A stopped instance starts playing from volume 0 so it fades in; one already playing
			/// keeps its current volume and only gets the new target.
			/// </summary>
			public SoundEffector(SoundEffectInstance sound, float target_volume)
			{
				mSoundEffect = sound;
				mTargetVolume = target_volume;
				if (sound.State == SoundState.Stopped)
				{
					sound.Volume = 0;
					sound.Play ();
				}
			}
			/// <summary>
			/// Once the volume equals the target, this stops the instance at once and returns true;
			/// with a target of 0 this ends a faded-out track.
			/// </summary>
			public bool Update(float delta)
			{
				mSoundEffect.Volume = Tools.LerpFloat (mSoundEffect.Volume, mTargetVolume, delta*FadeTime);
				if (mTargetVolume == mSoundEffect.Volume)
				{
					mSoundEffect.Stop(true);
					return true;
				}
				return false;
			}
		}
		private static List<SoundEffector> mMusicEffector;

		public static float MusicVolume
		{
			get{return mMusicVolume;}
			// Only targets above the new volume are lowered, so a track fading to 0 keeps fading;
			// going from 0.5 to 0.3 turns a 0.5 target into 0.3, while raising to 0.8 leaves it at
			// 0.5.
			set
			{
				mMusicVolume = MathHelper.Clamp (value, 0, 1);
				for (int i = 0; i < mMusicEffector.Count; i++)
				{
					if (mMusicEffector [i].TargetVolume > mMusicVolume)
					{
						mMusicEffector [i] = new SoundEffector (mMusicEffector[i].SoundEffect, mMusicVolume);
					}
				}
			}
		}

		public static float EffectsVolume
		{
			get{return mEffectsVolume;}
			set{mEffectsVolume = MathHelper.Clamp (value, 0, 1);}
		}
		public static void Load(SalvagerGame game)
		{

			mMusicVolume = 0.5f;
			mEffectsVolume = 0.5f;

			mGame = game;

			mVisiblePirates = 0;

			mMusicEffector = new List<SoundEffector> (0);

			mMusic = new Dictionary<string, SoundEffectInstance> ();
			string[] musicEffects = new string[]
			{
				"NoAction_01",
				"NoAction_02",
				"High_Action",
				"Low_Action",
                "Menu_Music"
            };
			foreach (string music in musicEffects)
			{
				mMusic.Add(music,game.Content.Load<SoundEffect> (Path.Combine("Sounds","Music",music)).CreateInstance ());
				mMusic[music].IsLooped = true;
			}
			// Loads Stinger-00 through Stinger-04 by appending the index to Stinger-0.
			mMusicStingers = new SoundEffect[5];
			for (int i = 0; i < mMusicStingers.Length;i++)
			{
				mMusicStingers [i] = game.Content.Load<SoundEffect> (Path.Combine("Sounds","Music","Stinger-0"+i));
			}
			mSoundEffects = new Dictionary<string, SoundEffect> ();

			string[] soundEffects =
			{
				"credits_change",
				"construction",
				"level_up",
				"beep",
				"click",
				"mass_driver",
				"laser",
				"plasma_cannon",
				"shield_collision",
				"alarm",
				"clink_0",
				"clink_1",
				"clink_2",
				"jumpgate_ambient",
				"jumping_0",
				"jumping_1",
				"destruction_large",
				"destruction_small",
				"destruction_medium",
				"impact_shield_small",
				"impact_shield_medium",
				"impact_armour_large",
				"impact_armour_medium",
				"impact_armour_small",
				"engine_medium",
				"engine_small",
				"impact_shield_large"
			};
			foreach (string sound in soundEffects)
			{
				mSoundEffects.Add (sound, game.Content.Load<SoundEffect> (Path.Combine("Sounds","Effects",sound)));
			}
		}
		public static void Update(GameTime game_time)
		{
			float delta = (float)game_time.ElapsedGameTime.TotalSeconds;

			for (int i = 0; i < mMusicEffector.Count; i++)
			{
				if (mMusicEffector [i].Update (delta))
				{
					mMusicEffector.RemoveAt (i);
					// Step back so the entry shifted into this index is not skipped.
					i--;
				}
			}
			mStingerAlarm -= delta;
			// NaN <= 0 is false, so a NaN timer never fires; the static default of 0 makes the
			// first Update play a stinger at once.
			if (mStingerAlarm <= 0)
			{
				mStingerAlarm = Configuration.Random.Next (23, 27);
				mMusicStingers [Configuration.Random.Next (mMusicStingers.Length)].Play (mMusicVolume, 0, 0);
			}
		}
		public static SoundEffect GetSoundEffect(string name)
		{
			return mSoundEffects [name];
		}
		public static void PlaySoundEffect(string name)
		{
			SoundEffect sound = GetSoundEffect (name);
			sound.Play (mEffectsVolume, 0, 0);
		}
		public static void PlayRandomSoundEffect(params string[] names)
		{
			string name = names [Configuration.Random.Next (0, names.Length)];
			SoundEffect sound = GetSoundEffect (name);
			sound.Play (mEffectsVolume, 0, 0);
		}
		/// <summary>
		/// Negative means menu music, 0 both NoAction tracks together, 1 or 2 Low_Action, and 3 or
		/// more High_Action; only the 0 state keeps stingers on, and coming from a NaN timer it
		/// fires one on the next Update.
		/// </summary>
		public static void SetPiratesVisible(int count)
		{
			for (int i = 0; i < mMusicEffector.Count; i++)
			{
				mMusicEffector [i] = new SoundEffector (mMusicEffector [i].SoundEffect, 0);
			}
			if (count<0)
			{
				AddMusicEffector (new SoundEffector (mMusic["Menu_Music"], mMusicVolume));
				mStingerAlarm = float.NaN;
			}
			else if (count == 0)
			{
				AddMusicEffector (new SoundEffector(mMusic["NoAction_01"],mMusicVolume));
				AddMusicEffector (new SoundEffector (mMusic ["NoAction_02"], mMusicVolume));
				if (float.IsNaN (mStingerAlarm))
				{
					mStingerAlarm = 0;
				}
			}
			else if(count < HighActionPirateCount)
			{
				AddMusicEffector (new SoundEffector(mMusic["Low_Action"],mMusicVolume));
				mStingerAlarm = float.NaN;
			}
			else
			{
				AddMusicEffector (new SoundEffector(mMusic["High_Action"],mMusicVolume));
				mStingerAlarm = float.NaN;
			}
			mVisiblePirates = count;
		}
		/// <summary>
		/// If the instance is already tracked, as when the same state repeats and the loop above
		/// just sent it toward 0, its entry is replaced instead of being added twice.
		/// </summary>
		private static void AddMusicEffector(SoundEffector effect)
		{
			for (int i =0;i < mMusicEffector.Count;i++)
			{
				if (mMusicEffector [i].SoundEffect == effect.SoundEffect)
				{
					mMusicEffector[i] = effect;
					return;
				}
			}
			mMusicEffector.Add (effect);
		}
		public static void Dispose ()
		{
			mSoundEffects.Clear ();
		}
	}
}
