using System.Collections.Generic;

/// <summary>
/// Frees the caches in use and sets up fresh ones, so data cached for an earlier round or career is
/// read again.
/// </summary>
public static class MemoryCacherInitializer
{
    static List<MemoryCacher> s_cachers = new List<MemoryCacher>();

    public static void CreateCachers()
    {
        foreach (MemoryCacher cacher in s_cachers)
        {
            cacher.FreeMemory();
        }
        s_cachers.Clear();

        s_cachers.Add(new CareerTeamDataManager());

        foreach (MemoryCacher cacher in s_cachers)
        {
            cacher.Prepare();
        }
    }
}
