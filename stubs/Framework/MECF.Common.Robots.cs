// Stand-in for the external equipment framework (MECF.Framework.Common.Robots): the members the EFEM RT code calls.
namespace MECF.Framework.Common.Robots
{
    /// <summary>One station on a robot path (see RobotBaseDevice.GetPath).</summary>
    public class PathStep
    {
        public PathStep(object step)
        {
            Step = step;
        }

        public object Step { get; }
    }
}
