/*
 * Names the command categories and the command words for the load port. No member has an explicit
 * value, so each takes its position from zero, and inserting or reordering members changes any
 * stored or cast numeric value.
 */
namespace EfemRT.Devices.LoadPorts.Hirata
{
    public enum HirataCommandType
    {
        SET,
        MOD,
        GET,
        MOV,
        TCH
    }
   
    public enum HirataCommand
    {
        RSET, 
        RTRY, 
        STPP,
        PASE,
        ABOT,
        RESM,
        TYP1,
        TYP2,
        TYP3,
        TYP4,
        TYP5,
        MAPP,
        MAP1, 
        MAP2, 
        POSO,
        STAS,
        STA1,
        STA2,
        MDAT, 
        MAPR,
        VERN, 
        POSD,
        MDAH,
        MDAP,
        MDTC,
        MDHS,
        MDPS, 
        LEST, 
        ORGN, 
        ABGN, 
        FPLD, 
        FPML, 
        FDOC, 
        FDLD,
        FDML, 
        FCLD, 
        FCML, 
        FPUL, 
        FPMU, 
        FVOF, 
        FVUL,
        FUDC, 
        FUMD,
        RMAP ,
        Z_MP,
    }
    
}
