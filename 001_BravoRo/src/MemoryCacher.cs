/// <summary>
/// Base of the career caches: Prepare makes the cache the one in use, FreeMemory drops what it
/// holds. MemoryCacherInitializer creates them.
/// </summary>
public abstract class MemoryCacher
{
    public abstract void Prepare();

    public abstract void FreeMemory();
}
