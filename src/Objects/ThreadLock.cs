/*
 * Wraps a SpinLock. Lock keeps calling TryEnter with an infinite timeout until it holds the lock,
 * TryLock makes a single attempt, and Unlock throws unless the calling thread holds the lock.
 */
using System;
using System.Threading;

namespace SpaceSalvagerBeta.Objects
{
	public class ThreadLock
	{
		SpinLock mLock;

		public void Initialise(object owner)
		{
			mLock = new SpinLock();
		}

		public void Lock()
		{
			#region Version One.

			bool lockTaken = false;

			while (!lockTaken)
			{
				mLock.TryEnter(-1, ref lockTaken);
			}

			#endregion
		}

		public bool TryLock()
		{
			#region Version One.

			bool lockTaken = false;
			mLock.TryEnter(ref lockTaken);

			return lockTaken;

			#endregion
		}

		public void Unlock()
		{
			if (mLock.IsHeldByCurrentThread)
				mLock.Exit();

			else
				throw new Exception("Cannot release lock, current thread does not hold this lock.");
		}

		public bool IsHeld()
		{
			return mLock.IsHeld;
		}
	}
}
