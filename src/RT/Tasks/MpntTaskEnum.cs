/*
 * Seven MPNT task options, G1 to P4 plus ParamNg, numbered 0 to 6.
 */
namespace EFEM.RT.Tasks
{
    public enum MpntTaskEnum
    {
        G1,
        GB,
        G4,
        P1,
        PB,
        P4,
        ParamNg,
    }
}
