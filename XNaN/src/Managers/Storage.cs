/*
 * Lets a player pick a storage device through the Guide and keeps the result both as the current
 * device and in a slot for the player who chose. Slots are indexed by player + 1, so -1 (no
 * specific player) uses slot 0 and players 0 to 3 use slots 1 to 4. ChooseStorage shows the
 * selector at once, or, while the Guide is visible, sets a wait flag that Update polls until the
 * selector can be shown. StorageSelected runs when the selector closes, clears IsChoosing and
 * stores the chosen device under whichever player m_playerChoosing names at that moment.
 */
#region Using Statements

using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.GamerServices;

#endregion

namespace XNaN.Managers
{
    public class Storage
    {
        #region Variables

        StorageDevice m_storageDevice;
        bool m_isChoosing;
        /// <summary>
        /// Set when a prompt was asked for while the Guide was visible; Update shows the selector
        /// once the Guide closes.
        /// </summary>
        bool m_waitChoose;

        /// <summary>
        /// -1 means the selector is shown without naming a player; it also picks the slot
        /// StorageSelected writes to.
        /// </summary>
        int m_playerChoosing = -1;

        /// <summary>
        /// Five slots so that player -1 through player 3 each get one after the +1 offset.
        /// </summary>
        StorageDevice[] m_storageDevices = new StorageDevice[5];

        #endregion

        #region Properties

        public bool IsChoosing
        {
            get { return m_isChoosing; }
        }

        public bool IsConnected
        {
            get { return m_storageDevice != null && m_storageDevice.IsConnected; }
        }

        public StorageDevice StorageDevice { get { return m_storageDevice; } }

        public int Player { get { return m_playerChoosing; } }

        #endregion

        #region Initialization

        /// <summary>
        /// Constructs a new storage management instance.
        /// </summary>
        public Storage()
        {
            m_storageDevices[0] = null;
            m_storageDevices[1] = null;
            m_storageDevices[2] = null;
            m_storageDevices[3] = null;
            m_storageDevices[4] = null;
        }

        #endregion

        #region Methods
        public bool IsValid(int player)
        {
            // Values of player outside -1 to 3 fall outside the array and throw.
            if (m_storageDevices[player + 1] != null)
            {
                try
                {
                    if(m_storageDevices[player + 1].IsConnected)
                        return true;

                    // A slot whose device has disconnected, or whose IsConnected check throws, is
                    // cleared, so later calls return false without checking again.
                    m_storageDevices[player + 1] = null;

                    return false;
                }
                catch
                {
                    m_storageDevices[player + 1] = null;

                    return false;
                }
            }
            
            return false;
        }

        public StorageDevice Get(int player)
        {
            // Can return a device that has since disconnected; IsValid checks the connection and
            // clears such slots.
            return m_storageDevices[player + 1];
        }

        /// <summary>
        /// Prompts the user to pick a storage device.
        /// </summary>
        /// <param name="player">Waits until specified player is available for prompt
        /// (useful for outer loops that want to avoid conflict).</param>
        public void ChooseStorage(int player)
        {
            if (player == -1)
            {
                ChooseStorage();

                return;
            }

            // Stored before the prompt so that StorageSelected, and a deferred prompt in Update,
            // use this player.
            m_playerChoosing = player;

            //If the guide is up, don't prompt yet.
            if (Guide.IsVisible)
            {
                m_waitChoose = true;
                m_isChoosing = true;
            }
            else
            {
                try
                {
                    m_isChoosing = true;
                    Guide.BeginShowStorageDeviceSelector((PlayerIndex)player,
                        StorageSelected, "Choose storage");
                }
                catch
                {
                    // If the selector can't be shown, the request is dropped rather than retried.
                    m_isChoosing = false;
                }
            }
        }

        /// <summary>
        /// Prompts the user to pick a storage device.
        /// Waits until the guide is not visible.
        /// </summary>
        public void ChooseStorage()
        {
            m_playerChoosing = -1;

            //If the guide is up, don't prompt yet.
            if (Guide.IsVisible)
            {
                m_waitChoose = true;
                m_isChoosing = true;
            }
            else
            {
                try
                {
                    m_isChoosing = true;
                    Guide.BeginShowStorageDeviceSelector(StorageSelected, "Choose storage");
                }
                catch
                {
                    m_isChoosing = false;
                }
            }
        }

        /// <summary>
        /// Update - used to poll the system until the guide isn't visible,
        /// so we can pop up the storage device prompt.
        /// </summary>
        public void Update()
        {
            if (m_waitChoose && !Guide.IsVisible)
            {
                try
                {
                    // Cleared first so the deferred prompt is shown only once, even if showing it
                    // throws.
                    m_waitChoose = false;
                    if (m_playerChoosing > -1)
                    {
                        Guide.BeginShowStorageDeviceSelector((PlayerIndex)m_playerChoosing,
                            StorageSelected, "Choose storage");
                    }
                    else
                    {
                        Guide.BeginShowStorageDeviceSelector(
                            StorageSelected, "Choose storage");
                    }
                    m_isChoosing = true;
                }
                catch
                {
                    m_isChoosing = false;
                }
            }
        }

        private void StorageSelected(IAsyncResult result)
        {
            m_isChoosing = false;

            try
            {
                StorageDevice s = Guide.EndShowStorageDeviceSelector(result);

                // Only a connected device replaces the current one; a null result leaves the
                // earlier choice as it was.
                if (s != null && s.IsConnected)
                {
                    m_storageDevice = s;

                    m_storageDevices[m_playerChoosing + 1] = s;
                }
            }
            catch
            {
                // If ending the selector throws, both the current device and this player's slot
                // are cleared.
                m_storageDevice = null;
                
                m_storageDevices[m_playerChoosing + 1] = null;
            }
        }

        #endregion
    }
}
