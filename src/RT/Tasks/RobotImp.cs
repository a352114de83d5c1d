/*
 * Base for robot tasks. ParseMovePosition converts an argument to MovePosition by case-sensitive
 * enum name or numeric value.
 */
using System;
using Efem.Protocol;

namespace EFEM.RT.Tasks
{
    public class RobotImp : CheckImp
    {
        public RobotImp()
        {
            
        }

        public bool ParseMovePosition(string args, out MovePosition pos)
        {
            if (Enum.TryParse(args, out pos))
            {
                return true;
            }
            return false;
        }
    }
}
