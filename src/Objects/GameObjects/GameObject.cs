using System;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Threading;

using SpaceSalvagerBeta.Components;
using SpaceSalvagerBeta.Objects.GameObjects;
using Lidgren.Network;

namespace SpaceSalvagerBeta.Objects.GameObjects
{
    /// <summary>
    /// An object that represents something in the world, and is updatable once every 'tick'.
    /// </summary>
    public abstract class GameObject : IDisposable, IComparable
    {
        #region Members
        ThreadLock mLock;
        float mTickMax, mTickCurrent;

        bool mEnabled;

        SalvagerComponent mComponentOwner;
        #endregion

        #region Properties
        public float TickMax
        {
            get { return mTickMax; }
            set { mTickMax = value; }
        }
        public float TickCurrent
        {
            get { return mTickCurrent; }
        }

        public bool Enabled
        {
            get { return mEnabled; }
            set { mEnabled = value; }
        }

        public SalvagerComponent ComponentOwner
        {
            get { return mComponentOwner; }
            set { mComponentOwner = value; }
        }
        #endregion

        #region Constructors
        public GameObject(SalvagerComponent owner)
        {
            mComponentOwner = owner;

            Initialise();
        }
        public GameObject(SalvagerComponent owner, NetIncomingMessage msg)
        {
            mComponentOwner = owner;

            Initialise();

            try
            {
                // Reads name/value pairs until the end tag, so every field a subclass sends must
                // be written as a tag string followed by its value. A field that fails to read is
                // logged and the loop moves to the next tag.
                while (msg.PeekString() != GetDataEnd())
                {
                    try
                    {
                        this.TakeCreationNetworkData(msg.ReadString(), msg);
                    }
                    catch (Exception e)
                    {
                        // Catching per field lets one bad field be skipped without losing the ones
                        // that follow, as long as the reader stays aligned on the next tag string.
                        this.ComponentOwner.Game.Log(e.ToString());
                    }
                }
            }
            catch (Exception e)
            {
                // Reached when the stream itself fails, for example when the end tag is missing.
                // The object keeps the defaults set by Initialise.
                this.ComponentOwner.Game.Log(e.ToString());
            }
        }
        #endregion

        #region Pure virtuals
        /// <summary>
        /// Update the state of the object.
        /// </summary>
        protected abstract void Update(float delta);
        #endregion

        #region Main methods
        /// <summary>
        /// Initialise the object.
        /// </summary>
        protected virtual void Initialise()
        {
            mLock = new ThreadLock();
            mLock.Initialise(this);

            mEnabled = true;

            // Default tick length is 1/30 s, so Update runs at most about 30 times per second
            // however often Tick is called.
            mTickMax = 1.0f / 30.0f;
            mTickCurrent = 0.0f;
        }

        /// <summary>
        /// Update the object, if it has waited long enough since last update.
        /// </summary>
        /// <param name="delta">The amount of time since last update.</param>
        public void Tick(float delta)
        {
            // Time builds up outside the lock, so a Tick that throws still counts its delta.
            mTickCurrent += delta;

            try
            {
                Lock();
                
                // Update gets the whole time built up, not the tick length. Frames of 0.02 s give
                // Update a delta of 0.04 after two frames.
                if (mTickCurrent >= mTickMax)
                {
                    if (Enabled)
                    {
                        Update(mTickCurrent);
                    }

                    // The counter resets even when the object is disabled, so time spent disabled
                    // is dropped rather than given to the first update after it is enabled again.
                    mTickCurrent = 0.0f;
                }
            }
            catch (Exception e)
            {
                // ComponentOwner may be null here, so logging is skipped in that case instead of
                // throwing from the catch block.
                if (ComponentOwner != null)
                {
                    ComponentOwner.Game.Log(e.ToString());
                }
            }
            finally
            {
                Unlock();
            }
        }
        /// <summary>
        /// Draw the object to the screen.
        /// </summary>
        public virtual void Render(SpriteBatch renderer)
        {
        }
        public virtual float GetDepth()
        {
            return 1.0f;
        }

        /// <summary>
        /// Get the data required for synchronising the current state of the object, and places it in the message.
        /// </summary>
        /// <returns>The message containing the network data.</returns>
        public void GetUpdateNetworkStream(NetOutgoingMessage msg)
        {
            try
            {
                Lock();
                
                GetUpdateNetworkData(msg);

                // The end tag must come last; TakeUpdateNetworkStream reads until it sees this
                // tag.
                msg.Write(GetDataEnd());
            }
            catch (Exception e)
            {
                ComponentOwner.Game.Log(e.ToString());
            }
            finally
            {
                 Unlock();
            }
        }
        /// <summary>
        /// Get the data required for sending over the network for updating the object.
        /// </summary>
        /// <returns>The network message for updating.</returns>
        protected virtual void GetUpdateNetworkData(NetOutgoingMessage msg)
        {
            // Nothing at this level: every subclass chain ends here.
        }

        /// <summary>
        /// Get the data required for sending over the network for creating the object, including updated data.
        /// </summary>
        /// <returns>The network message for creating.</returns>
        public void GetCreationNetworkStream(NetOutgoingMessage msg)
        {
            try
            {
                Lock();
                
                // The type name comes first so the receiver knows which class to build before that
                // class reads the creation fields.
                msg.Write(GetType().Name);

                GetCreationNetworkData(msg);

                // Update fields follow the creation fields, so a new object also gets the current
                // state. Both sets end at one shared end tag.
                GetUpdateNetworkData(msg);

                msg.Write(GetDataEnd());
            }
            catch (Exception e)
            {
                ComponentOwner.Game.Log(e.ToString());
            }
            finally
            {
                Unlock();
            }
        }
        /// <summary>
        /// Get the data required for sending over the network for creating the object fully.
        /// </summary>
        protected virtual void GetCreationNetworkData(NetOutgoingMessage msg)
        {
            // Nothing at this level: every subclass chain ends here.
        }

        /// <summary>
        /// Get the tag to stop reading the network message stream.
        /// </summary>
        /// <returns>The tag.</returns>
        private string GetDataEnd()
        {
            return "DATA_END";
        }
        #endregion

        #region Network control
        /// <summary>
        /// Take a series of network messages, and update the state of the object appropriately.
        /// </summary>
        /// <param name="msg">Network message stream.</param>
        public void TakeUpdateNetworkStream(NetIncomingMessage msg)
        {
            try
            {
                Lock();

                // Unlike the constructor path, this runs under the object's lock, so it cannot
                // overlap Tick or a network write.
                while (msg.PeekString() != GetDataEnd())
                {
                    try
                    {
                        this.TakeUpdateNetworkData(msg.ReadString(), msg);
                    }
                    catch (Exception e)
                    {
                        this.ComponentOwner.Game.Log(e.ToString());
                    }
                }
            }
            catch (Exception e)
            {
                this.ComponentOwner.Game.Log(e.ToString());
            }
            finally
            {
                Unlock();
            }
        }
        /// <summary>
        /// The data that is required for updating this object.
        /// </summary>
        /// <param name="name">The name of the data.</param>
        /// <param name="msg">The network message.</param>
        protected virtual void TakeUpdateNetworkData(String name, NetIncomingMessage msg)
        {
            throw new System.NotSupportedException();
        }
        /// <summary>
        /// The data required for the constructor when sent over the network.
        /// </summary>
        /// <param name="name">The name of the data.</param>
        /// <param name="msg">The network message.</param>
        protected virtual void TakeCreationNetworkData(String name, NetIncomingMessage msg)
        {
            // By default creation fields use the update reader, so subclasses only need to
            // override this for fields sent at creation.
            TakeUpdateNetworkData(name, msg);
        }
        #endregion

        #region Destruction methods
        /// <summary>
        /// Ask to be removed from the ComponentOwner.
        /// </summary>
        /// <returns>Whether it was success or not.</returns>
        public bool Destroy()
        {
            // OnDestroy and Dispose run before removal from the owner, so they still see the
            // object registered.
            OnDestroy();

            Dispose();
            // An object with no owner counts as destroyed.
            return mComponentOwner == null || mComponentOwner.RemoveGameObject(this);
        }

        /// <summary>
        /// Called when the object is about to be destroyed.
        /// </summary>
        protected virtual void OnDestroy()
        {
        }
        #endregion

        #region Thread-Locks
        /// <summary>
        /// Lock the object. When this is locked, no other thread may operate on the object.
        /// </summary>
        public void Lock()
        {
            mLock.Lock();
        }
        /// <summary>
        /// Unclock the object. This allows other threads to operate on the object.
        /// </summary>
        public void Unlock()
        {
            mLock.Unlock();
        }
        /// <summary>
        /// Attempt to lock the object.
        /// </summary>
        /// <returns>Whether the attempt was successful.</returns>
        public bool TryLock()
        {
            return mLock.TryLock();
        }
        #endregion

        #region IDisposable Members

        public virtual void Dispose()
        {
        }

        #endregion
        #region IComparable Members

        public virtual int CompareTo(object obj)
        {
            GameObject gobj = obj as GameObject;

            // Higher depth sorts first, so sorting a list puts the deepest objects at the front.
            // obj must be a GameObject.
            if (GetDepth() < gobj.GetDepth())
            {
                return 1;
            }
            else if (GetDepth() > gobj.GetDepth())
            {
                return -1;
            }
            else
            {
                return 0;
            }
        }

        #endregion
    }
}
