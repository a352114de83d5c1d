using MECF.Framework.RT.Core.Applications;

namespace EFEM.RT.Systems
{
    /// <summary>
    /// The instance handed to RtApplication; its loader is the ToolLoader.
    /// </summary>
    public class RtInstance : IRtInstance
    {
        public IRtLoader Loader { get; } = new ToolLoader();
    }
}
