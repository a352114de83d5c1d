// Stand-in for the external equipment framework (MECF.Framework.Common.CommonData): the members the EFEM RT code calls.
namespace MECF.Framework.Common.CommonData
{
    public enum WaferSizeEnum {  }
}
