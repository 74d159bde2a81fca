// Stand-in for Microsoft.Xna.Framework.GamerServices (XNA 3.1): local profiles instead of Xbox LIVE, a Marketplace that sells nothing; see README.md.

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using Microsoft.Xna.Framework.Storage;

namespace Microsoft.Xna.Framework.GamerServices
{
    /// <summary>
    /// The system interface: sign-in, Marketplace and storage device selector.
    /// </summary>
    public static class Guide
    {
        /// <summary>
        /// Stand-in flag, false by default: only a test's own call sets it, to play the bought game.
        /// </summary>
        public static bool SimulatePurchase { get; set; }

        /// <summary>
        /// True: the game is unpaid (unless <see cref="SimulatePurchase"/> is set).
        /// </summary>
        public static bool IsTrialMode
        {
            get { return !SimulatePurchase; }
        }

        /// <summary>
        /// Always false: no system overlay is ever shown.
        /// </summary>
        public static bool IsVisible
        {
            get { return false; }
        }

        /// <summary>
        /// Signs in local profiles ("Player1".."Player4") at the first <paramref name="paneCount"/> free player indices.
        /// </summary>
        public static void ShowSignIn(int paneCount, bool onlineOnly)
        {
            int signedIn = 0;

            for (PlayerIndex index = PlayerIndex.One; index <= PlayerIndex.Four && signedIn < paneCount; index++)
            {
                if (Gamer.SignedInGamers[index] == null)
                {
                    Gamer.SignedInGamers.Add(new SignedInGamer(index));
                    signedIn++;
                }
            }
        }

        /// <summary>
        /// Sells nothing: the game stays in trial mode.
        /// </summary>
        public static void ShowMarketplace(PlayerIndex player)
        {
        }

        /// <summary>
        /// Chooses the storage device for a player; completes at once, calling <paramref name="callback"/>.
        /// </summary>
        public static IAsyncResult BeginShowStorageDeviceSelector(PlayerIndex player, AsyncCallback callback, object state)
        {
            return BeginShowStorageDeviceSelector(callback, state);
        }

        /// <summary>
        /// Chooses the storage device; completes at once, calling <paramref name="callback"/>.
        /// </summary>
        public static IAsyncResult BeginShowStorageDeviceSelector(AsyncCallback callback, object state)
        {
            return CompletedAsyncResult.Complete(new StorageDevice(), callback, state);
        }

        /// <summary>
        /// The storage device that the selector chose.
        /// </summary>
        public static StorageDevice EndShowStorageDeviceSelector(IAsyncResult result)
        {
            return (StorageDevice)((CompletedAsyncResult)result).Result;
        }
    }

    /// <summary>
    /// An asynchronous call that completed at once, carrying its result.
    /// </summary>
    internal sealed class CompletedAsyncResult : IAsyncResult
    {
        private readonly object m_state;
        private readonly object m_result;
        private ManualResetEvent m_waitHandle;

        private CompletedAsyncResult(object result, object state)
        {
            m_result = result;
            m_state = state;
        }

        /// <summary>
        /// Makes a completed result and calls the callback with it.
        /// </summary>
        internal static IAsyncResult Complete(object result, AsyncCallback callback, object state)
        {
            CompletedAsyncResult asyncResult = new CompletedAsyncResult(result, state);

            if (callback != null)
            {
                callback(asyncResult);
            }

            return asyncResult;
        }

        internal object Result
        {
            get { return m_result; }
        }

        public object AsyncState
        {
            get { return m_state; }
        }

        public WaitHandle AsyncWaitHandle
        {
            get
            {
                if (m_waitHandle == null)
                {
                    m_waitHandle = new ManualResetEvent(true);
                }

                return m_waitHandle;
            }
        }

        public bool CompletedSynchronously
        {
            get { return true; }
        }

        public bool IsCompleted
        {
            get { return true; }
        }
    }

    /// <summary>
    /// A gamer: a local profile or a member of a network session.
    /// </summary>
    public abstract class Gamer
    {
        private static readonly SignedInGamerCollection sm_signedInGamers = new SignedInGamerCollection();

        private readonly string m_gamertag;

        internal Gamer(string gamertag)
        {
            m_gamertag = gamertag;
        }

        /// <summary>
        /// The profiles signed in on this machine.
        /// </summary>
        public static SignedInGamerCollection SignedInGamers
        {
            get { return sm_signedInGamers; }
        }

        /// <summary>
        /// The gamer's name.
        /// </summary>
        public string Gamertag
        {
            get { return m_gamertag; }
        }

        /// <summary>
        /// The game's own object for this gamer.
        /// </summary>
        public object Tag { get; set; }
    }

    /// <summary>
    /// A local profile signed in at a player index.
    /// </summary>
    public sealed class SignedInGamer : Gamer
    {
        private readonly PlayerIndex m_playerIndex;
        private readonly GamerPrivileges m_privileges = new GamerPrivileges();

        internal SignedInGamer(PlayerIndex playerIndex)
            : base("Player" + ((int)playerIndex + 1))
        {
            m_playerIndex = playerIndex;
        }

        /// <summary>
        /// The controller of this profile.
        /// </summary>
        public PlayerIndex PlayerIndex
        {
            get { return m_playerIndex; }
        }

        /// <summary>
        /// What the profile may do: nothing on LIVE.
        /// </summary>
        public GamerPrivileges Privileges
        {
            get { return m_privileges; }
        }
    }

    /// <summary>
    /// The LIVE privileges of a profile.
    /// </summary>
    public sealed class GamerPrivileges
    {
        internal GamerPrivileges()
        {
        }

        /// <summary>
        /// False: a local profile cannot buy from the Marketplace.
        /// </summary>
        public bool AllowPurchaseContent
        {
            get { return false; }
        }
    }

    /// <summary>
    /// A read-only list of gamers that its owner keeps up to date.
    /// </summary>
    public class GamerCollection<T> : ReadOnlyCollection<T> where T : Gamer
    {
        internal GamerCollection(IList<T> gamers)
            : base(gamers)
        {
        }
    }

    /// <summary>
    /// The signed-in profiles, in player index order.
    /// </summary>
    public sealed class SignedInGamerCollection : GamerCollection<SignedInGamer>
    {
        internal SignedInGamerCollection()
            : base(new List<SignedInGamer>())
        {
        }

        /// <summary>
        /// The profile signed in at <paramref name="index"/>, or null.
        /// </summary>
        public SignedInGamer this[PlayerIndex index]
        {
            get
            {
                foreach (SignedInGamer gamer in this)
                {
                    if (gamer.PlayerIndex == index)
                    {
                        return gamer;
                    }
                }

                return null;
            }
        }

        internal void Add(SignedInGamer gamer)
        {
            Items.Add(gamer);
        }
    }

    /// <summary>
    /// The gamer services, as a game component; it has nothing to update.
    /// </summary>
    public class GamerServicesComponent : GameComponent
    {
        /// <summary>
        /// Makes the component for <paramref name="game"/>.
        /// </summary>
        public GamerServicesComponent(Game game)
            : base(game)
        {
        }
    }
}
