/*
 * Provides an AppStateClient for when saved state is not supported: it keeps a message given at
 * construction and throws NotImplementedException with that message from both load and update.
 */
using System;

using GooglePlayGames.OurUtils;
using GooglePlayGames.BasicApi;

namespace GooglePlayGames.Native
{
    internal class UnsupportedAppStateClient : AppStateClient
    {
        private readonly string mMessage;

        internal UnsupportedAppStateClient(string message)
        {
            mMessage = Misc.CheckNotNull(message);
        }

        public void LoadState(int slot, OnStateLoadedListener listener)
        {
            throw new NotImplementedException(mMessage);
        }


        public void UpdateState(int slot, byte[] data, OnStateLoadedListener listener)
        {
            throw new NotImplementedException(mMessage);
        }
    }
}
