namespace EFEM.RT.Modules
{
    /// <summary>
    /// Prepare is 0 and is the default of an unset field.
    /// </summary>
    public enum SorterCycleState
    {
        Prepare,
        Transfer,
        Post,
    }
}
