using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Diagnostics;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;

using SpaceSalvagerBeta.Managers;
using SpaceSalvagerBeta.Objects;
using SpaceSalvagerBeta.Objects.Data;
using SpaceSalvagerBeta.Objects.Data.Ships.Modules;

namespace SpaceSalvagerBeta.Components.Services
{
    /// <summary>
    /// Runs delegates either on thread-pool workers, limited to one event slot per logical CPU, or
    /// on the game thread inside Update. UI work is bounded by a frame time budget.
    /// </summary>
    public class SalvagerServices : GameComponent
    {
        public delegate void SalvagerAsyncOperation();

        #region Init ------------------------------------------------------------------------------
        private ManualResetEvent[] mAsyncOperations;
        private ThreadLock mQueueLock;
        private Queue<ThreadData> mOperationsQueue;
        private List<Int32> mOperationIDs;

        private ThreadLock mUIQueueLock;
        private Queue<ThreadData> mUIOperationsQueue;
        private Dictionary<ThreadData, ManualResetEventSlim> mUIOperationsQueueFlags;

        private Stopwatch mStopwatch;

        /// <summary>
        /// An exception from a worker, rethrown by Update on the game thread so that it reaches
        /// the crash screen.
        /// </summary>
        private Exception mWorkerFailure;

        public SalvagerGame Game { get { return base.Game as SalvagerGame; } }

        public SalvagerServices(SalvagerGame game)
            : base(game)
        {
            // Updating last means UI-queued work runs after every other component has updated in
            // the frame.
            this.UpdateOrder = Int32.MaxValue;
            // Create the stuff we need for our sweet asynchronous stuff.  How sweet!
            mOperationsQueue = new Queue<ThreadData>(0);
            // The slot count equals the logical CPU count. If the WMI query fails, the count is 0,
            // no slots exist, and all background work stays queued.
            mAsyncOperations = new ManualResetEvent[CalculateCPUCount()];
            mOperationIDs = new List<Int32>();

            for (int i = 0; i < mAsyncOperations.Length; i++)
            {
                // Slots start signalled, meaning free. BeginThread resets a slot to claim it, and
                // the worker sets it again when the queue is empty.
                mAsyncOperations[i] = new ManualResetEvent(true);
            }

            mQueueLock = new ThreadLock();
            mQueueLock.Initialise(mOperationsQueue);

            mUIOperationsQueue = new Queue<ThreadData>();
            mUIOperationsQueueFlags = new Dictionary<ThreadData, ManualResetEventSlim>();
            
            mStopwatch = new Stopwatch();
            mStopwatch.Start();

            mUIQueueLock = new ThreadLock();
            mUIQueueLock.Initialise(mUIOperationsQueue);
        }
        #endregion

        #region XNA Methods -----------------------------------------------------------------------
        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            if (mWorkerFailure != null)
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(mWorkerFailure).Throw();

            ExecuteUIThreads();

            // Restarting here means the next frame's UI budget is measured from the end of this
            // Update.
            mStopwatch.Restart();
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if (disposing)
            {
                // Ensure that all asynchronous operations have stopped before we get rid of the queue.
                // The game loop has ended, so the graphics and UI work that workers wait for is run
                // here.
                while (!WaitHandle.WaitAll(mAsyncOperations, 10))
                {
                    Game.RunWorkersGraphics();
                    ExecuteUIThreads();
                }

                try
                {
                    mQueueLock.Lock();
                    mOperationsQueue.Clear();
                }
                catch(Exception e)
                {
                    Game.Log(e.ToString());
                }
                finally
                {
                    mQueueLock.Unlock();
                }
            }
        }
        #endregion

        #region Methods ---------------------------------------------------------------------------
        private int CalculateCPUCount()
        {
            //Create new ManagementObjectSearcher object
            System.Management.ManagementObjectSearcher searcher = new System.Management.ManagementObjectSearcher("Select * from Win32_ComputerSystem");

            int count = 0;

            //Loop through each object (should be only 1 item, as there is one ComputerSystem)

            foreach (System.Management.ManagementBaseObject queryObj in searcher.Get())
            {
                //Read the value of the "NumberOfLogicalProcessors" property.
                try
                {
                    // Counts from every returned system object are summed. A failed read is logged
                    // and contributes 0.
                    count += byte.Parse(queryObj["NumberOfLogicalProcessors"].ToString());
                }
                catch (Exception e)
                {
                    Game.Log("GameInfo::Cannot access logical CPU count");
                    Game.Log(e.ToString());
                }
            }
            return count;
        }

        private void StartThread(ThreadData data, ManualResetEvent operation)
        {
            ThreadPool.QueueUserWorkItem(delegate
            {
                ExecuteManagedThread(operation, data);
            });
        }

        /// <summary>
        /// The worker runs its first operation, then keeps taking queued ones under the lock. It
        /// frees its slot only when the queue is empty, so queued work is drained by workers that
        /// are already running.
        /// </summary>
        private void ExecuteManagedThread(ManualResetEvent start, ThreadData data)
        {
            // The managed thread ID is recorded so IsManagedTask can tell worker threads apart.
            // Adds and removes take mQueueLock, as IsManagedTask does.
            try
            {
                mQueueLock.Lock();
                mOperationIDs.Add(Thread.CurrentThread.ManagedThreadId);
            }
            finally
            {
                mQueueLock.Unlock();
            }

            while (true)
            {
                try
                {
                    data.Start();
                }
                catch (Exception e)
                {
                    mWorkerFailure = e;
                }

                try
                {
                    mQueueLock.Lock();

                    if (mOperationsQueue.Count > 0)
                    {
                        data = mOperationsQueue.Dequeue();
                    }
                    else
                    {
                        start.Set();
                        break;
                    }
                }
                catch(Exception e)
                {
                    Game.Log(e.ToString());
                }
                finally
                {
                    mQueueLock.Unlock();
                }
            }

            try
            {
                mQueueLock.Lock();
                mOperationIDs.Remove(Thread.CurrentThread.ManagedThreadId);
            }
            finally
            {
                mQueueLock.Unlock();
            }
        }

        /// <summary>
        /// UI operations run on the game thread. The lock is released around each operation so that
        /// other threads can enqueue meanwhile.
        /// </summary>
        private void ExecuteUIThreads()
        {
            try
            {
                mUIQueueLock.Lock();

                while (mUIOperationsQueue.Count > 0)
                {
                    // Get our queued operation for running.
                    ThreadData operation = mUIOperationsQueue.Dequeue();

                    try
                    {
                        mUIQueueLock.Unlock();

                        operation.Start();
                    }
                    catch (Exception e)
                    {
                        Game.Log(e.ToString());
                    }
                    finally
                    {
                        mUIQueueLock.Lock();
                        // The caller's wait handle is signalled, under the lock, after the run
                        // whether or not the operation threw.
                        mUIOperationsQueueFlags[operation].Set();
                        mUIOperationsQueueFlags.Remove(operation);
                    }

                    // Once the frame budget is used up, the remaining UI operations wait for the
                    // next Update.
                    if (mStopwatch.Elapsed.TotalSeconds > Game.TargetElapsedTime.TotalSeconds)
                    {
                        break;
                    }
                }
            }
            catch(Exception e)
            {
                Game.Log(e.ToString());
            }
            finally
            {
                mUIQueueLock.Unlock();
            }
        }

        /// <summary>
        /// Null, or an ID that is not currently recorded, gives false.
        /// </summary>
        public bool IsManagedTask(int? id)
        {
            if (id != null)
            {
                try
                {
                    mQueueLock.Lock();

                    foreach (int i in mOperationIDs)
                    {
                        if (i == id && id != null)
                        {
                            return true;
                        }
                    }
                }
                catch (Exception e)
                {
                    Game.Log(e.ToString());
                }
                finally
                {
                    mQueueLock.Unlock();
                }
            }

            return false;
        }

        /// <summary>
        /// The operation goes to the first free slot. If every slot is busy, it is queued for
        /// whichever worker finishes first.
        /// </summary>
        public void BeginThread(GameComponent comp, SalvagerAsyncOperation start)
        {
            // Get a new data struct ready.
            ThreadData data = new ThreadData(comp, start);
            bool usedThread = false;

            try
            {
                // The slots are tested and the operation queued under the lock a worker takes to
                // free its slot, so no two calls claim one slot and no operation is queued just
                // after the last busy worker found the queue empty.
                mQueueLock.Lock();

                // Test each of the threads for availabilty.  We need to despatch any operation that is queued just because this works multithreaded doesn't mean that it runs at all accurately considering XNA is not
                // completely thread safe.  We still need to limit these tasks to the pace of the main thread.
                for (int i = 0; i < mAsyncOperations.Length; i++)
                {
                    // A zero timeout tests the slot without blocking.
                    if (mAsyncOperations[i].WaitOne(TimeSpan.Zero))
                    {
                        mAsyncOperations[i].Reset();
                        StartThread(data, mAsyncOperations[i]);
                        usedThread = true;
                        break;
                    }
                }

                // If we get this far, then we need to queue the operation.
                if (!usedThread)
                {
                    mOperationsQueue.Enqueue(data);
                }
            }
            catch (Exception e)
            {
                Game.Log(e.ToString());
            }
            finally
            {
                mQueueLock.Unlock();
            }
        }

        /// <summary>
        /// Returns a flag that is set after the operation has run on the game thread. If enqueueing
        /// fails, the method returns null.
        /// </summary>
        public ManualResetEventSlim QueueUIThread(GameComponent comp, SalvagerAsyncOperation start)
        {
            try
            {
                mUIQueueLock.Lock();
                
                ThreadData data = new ThreadData(comp, start);
                mUIOperationsQueue.Enqueue(data);

                ManualResetEventSlim mre = new ManualResetEventSlim(false);

                mUIOperationsQueueFlags.Add(data, mre);

                return mre;
                
            }
            catch(Exception e)
            {
                Game.Log(e.ToString());
                return null;
            }
            finally
            {
                mUIQueueLock.Unlock();
            }
        }
        #endregion

        #region Structs ---------------------------------------------------------------------------
        /// <summary>
        /// A reference type, so each queued entry is its own dictionary key even when the same
        /// component queues the same method twice.
        /// </summary>
        private class ThreadData
        {
            public GameComponent Owner { get { return mOwner; } }
            public SalvagerAsyncOperation Start { get { return mStart; } }

            private GameComponent mOwner;
            private SalvagerAsyncOperation mStart;

            public ThreadData(GameComponent owner, SalvagerAsyncOperation start)
            {
                mOwner = owner;
                mStart = start;
            }
        }
        #endregion
    }
}
