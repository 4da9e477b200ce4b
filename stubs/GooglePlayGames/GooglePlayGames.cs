// Stand-in for the Google Play Games plugin (BasicApi, OurUtils): the types the vendored App State
// client files name. The sign-in and cloud-save service is not rebuilt here.
using System;

namespace GooglePlayGames.BasicApi
{
    /// <summary>Receives cloud-save results; only named as a parameter type.</summary>
    public partial interface OnStateLoadedListener
    {
    }
}

namespace GooglePlayGames.OurUtils
{
    public static partial class Misc
    {
        public static T CheckNotNull<T>(T value)
        {
            if (value == null)
            {
                throw new ArgumentNullException();
            }
            return value;
        }
    }
}
