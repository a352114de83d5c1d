// Stand-in for the external equipment framework (MECF.Framework.Common.Equipment): the members the EFEM RT code calls.
using System;

namespace MECF.Framework.Common.Equipment
{
    public static class ModuleHelper
    {
        public static ModuleName Converter(this string module) { return (ModuleName)Enum.Parse(typeof(ModuleName), module); }

        public static bool IsAligner(this ModuleName m)
        {
            return m == ModuleName.Aligner || m == ModuleName.Aligner1 || m == ModuleName.Aligner2 || m == ModuleName.CenterAligner
                || m == ModuleName.PreAlign || m == ModuleName.preAligner || m == ModuleName.PreAligner1 || m == ModuleName.PreAligner2;
        }

        public static bool IsBuffer(this ModuleName m)
        {
            string name = m.ToString();
            return name.StartsWith("Buffer") || name.StartsWith("VacuumBuffer") || name.StartsWith("LaserMarkBuffer");
        }

        public static bool IsCoolingBuffer(this ModuleName m) { return m.ToString().StartsWith("CoolingBuffer"); }

        public static bool IsLoadLock(this ModuleName m)
        {
            string name = m.ToString();
            return name.StartsWith("LoadLock") || (name.StartsWith("LL") && name.Length == 3);
        }

        public static bool IsLoadPort(this ModuleName m) { return m.ToString().StartsWith("LP") || m.ToString().StartsWith("LoadPort"); }

        public static bool IsRobot(this ModuleName m) { return m == ModuleName.Robot || m == ModuleName.RobotEx || m == ModuleName.RobotBack || m == ModuleName.RB1; }

        /// <summary>
        /// One module can stand under several names (see ModuleName); the stand-in's device registry
        /// keys a module by the name it prints.
        /// </summary>
        internal static string Canonical(string name)
        {
            return name != null && Enum.IsDefined(typeof(ModuleName), name) ? ((ModuleName)Enum.Parse(typeof(ModuleName), name)).ToString() : name;
        }
    }

    /// <summary>
    /// Names of one module share its value (LoadPortN and LPN, BufferChamberN and BufferN, LoadLockN
    /// and LLN, FM and RB1 and Robot). The members are declared in ascending value order, so the
    /// runtime looks a value's name up (a binary search) in declaration order; in each group the name
    /// the code expects to print (LPN, BufferN, LLN, Robot) stands where that search lands.
    /// </summary>
    public enum ModuleName
    {
        System = 0, Robot = 1, FM = Robot, RB1 = Robot, Aligner = 2, Buffer = 3, BufferA = 4, BufferB = 5,
        CenterAligner = 8, CoolingBuffer = 9, CoolingBuffer1 = 10, CoolingBuffer2 = 11, EFEM = 12, FrontOpenJaw = 14,
        LaserMarkBuffer1 = 15, LaserMarkBuffer2 = 16, LaserMarkBuffer3 = 17, Aligner1 = 18, Aligner2 = 19, LL1 = 20,
        LoadLock1 = LL1, LLA = 21, LLB = 22, LLC = 23, LLD = 24, LLE = 25, LLF = 26, LLG = 27, LLH = 28, LoadLock = 29,
        LoadLockChamberA = 32, LoadLockChamberB = 33, LoadPort = 34, PM1 = 55, PM2 = 56, PM3 = 57, PM5 = 58, PMA = 59,
        PMB = 60, PreAlign = 61, preAligner = 62, PreAligner1 = 63, PreAligner2 = 64, RobotBack = 66, RobotEx = 67,
        RouteEngine = 68, SignalTower = 69, Undefine = 70, VacuumBuffer = 71, VacuumBuffer1 = 72, VacuumBuffer10 = 73,
        VacuumBuffer2 = 74, VacuumBuffer3 = 75, VacuumBuffer4 = 76, VacuumBuffer7 = 77, VacuumBuffer8 = 78,
        VacuumBuffer9 = 79, Buffer1 = 80, BufferChamber1 = Buffer1, Buffer2 = 81, BufferChamber2 = Buffer2,
        Buffer3 = 82, Buffer4 = 83, Buffer5 = 84, LoadLock2 = LL2, LL2 = 85, LL3 = 86, LL4 = 87, LL5 = 88, LL6 = 89,
        LL7 = 90, LL8 = 91, LP1 = 1001, LoadPort1 = LP1, LP2 = 1002, LoadPort2 = LP2, LoadPort3 = LP3, LP3 = 1003,
        LP4 = 1004, LoadPort4 = LP4, LP5 = 1005, LoadPort5 = LP5, LoadPort6 = LP6, LP6 = 1006, LP7 = 1007,
        LoadPort7 = LP7, LP8 = 1008, LoadPort8 = LP8, LoadPort9 = LP9, LP9 = 1009, LP10 = 1010, LoadPort10 = LP10
    }
}
