/*
 * Declares loading and updating of per-slot saved state, with results reported through an
 * OnStateLoadedListener.
 */
using GooglePlayGames.OurUtils;
using GooglePlayGames.BasicApi;

namespace GooglePlayGames.Native
{
    internal interface AppStateClient
    {
        void LoadState(int slot, OnStateLoadedListener listener);
        void UpdateState(int slot, byte[] data, OnStateLoadedListener listener);
    }
}
