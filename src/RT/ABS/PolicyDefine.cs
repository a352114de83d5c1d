/*
 * Defines a set of policy classes, each deriving from CheckImp and implementing IPolicy through a
 * single Check(device, out reason) method. In every class shown here, Check ignores the device
 * argument, sets reason to an empty string and returns true, so a caller that consults any of
 * these policies is told the device passes. No class declares fields and every constructor is
 * empty, so an instance holds no state of its own beyond what CheckImp provides. The classes
 * differ only in name, which lets a caller select one by type while getting the same result.
 */
namespace EFEM.RT.ABS
{
    /// <summary>
    /// Accepts every device; the parameterless constructor takes no configuration.
    /// </summary>
    public class CLAMPONPolicy : CheckImp,IPolicy
    {
        public CLAMPONPolicy()
        {
        }

        public bool Check(string device, out string reason)
        {
            // An out parameter must be assigned on every path, so reason is set even on success;
            // the empty string carries no rejection text.
            reason = string.Empty;
            // True means the check passes whatever string is passed as device, null included,
            // since the argument is never read.
            return true;
        }
    }

    /// <summary>
    /// Same behavior as CLAMPONPolicy: no state, and Check always passes.
    /// </summary>
    public class CLAMPOFPolicy : CheckImp,IPolicy
    {
        public CLAMPOFPolicy()
        {
        }

        public bool Check(string device, out string reason)
        {
            reason = string.Empty;
            return true;
        }
    }

    /// <summary>
    /// Check returns true with an empty reason for any device.
    /// </summary>
    public class PRTWAFPolicy : CheckImp, IPolicy
    {
        public PRTWAFPolicy()
        {
        }

        public bool Check(string device, out string reason)
        {
            reason = string.Empty;
            return true;
        }
    }

    /// <summary>
    /// Also unconditional: no field or argument influences the result.
    /// </summary>
    public class COMMANDPolicy : CheckImp,IPolicy
    {
        public COMMANDPolicy()
        {

        }
        public bool Check(string device, out string reason)
        {
            reason = string.Empty;
            return true;
        }
    }

    /// <summary>
    /// Passes every device, so a caller waiting for a false result from this policy will never see
    /// one.
    /// </summary>
    public class PODNGPolicy : CheckImp,IPolicy
    {
        public PODNGPolicy()
        {
        }

        public bool Check(string device, out string reason)
        {
            reason = string.Empty;
            return true;
        }
    }

    /// <summary>
    /// Identical body to the classes above.
    /// </summary>
    public class PODMISMATCHPolicy : CheckImp, IPolicy
    {
        public PODMISMATCHPolicy()
        {
        }

        public bool Check(string device, out string reason)
        {
            reason = string.Empty;
            return true;
        }
    }

    /// <summary>
    /// Like the rest of the set, holds no state and accepts every device.
    /// </summary>
    public class VAC_SPolicy : CheckImp,IPolicy
    {
        public VAC_SPolicy()
        {

        }

        public bool Check(string device, out string reason)
        {
            reason = string.Empty;
            return true;
        }
    }

    public class CLAMP_SPolicy : CheckImp, IPolicy
    {
        public CLAMP_SPolicy()
        {

        }

        public bool Check(string device, out string reason)
        {
            reason = string.Empty;
            return true;
        }
    }
    /// <summary>
    /// Returns true with an empty reason regardless of input.
    /// </summary>
    public class SAFTYPolicy : CheckImp, IPolicy
    {
        public SAFTYPolicy()
        {
        }

        public bool Check(string device, out string reason)
        {
            reason = string.Empty;
            return true;
        }
    }

    /// <summary>
    /// Same unconditional pass as its neighbors.
    /// </summary>
    public class LOCKNGPolicy : CheckImp, IPolicy
    {
        public LOCKNGPolicy()
        {
        }

        public bool Check(string device, out string reason)
        {
            reason = string.Empty;
            return true;
        }
    }

    public class UNLOCKNGPolicy : CheckImp, IPolicy
    {
        public UNLOCKNGPolicy()
        {
        }

        public bool Check(string device, out string reason)
        {
            reason = string.Empty;
            return true;
        }
    }

    /// <summary>
    /// Check leaves reason empty and reports success for any device name.
    /// </summary>
    public class L_KEY_LKPolicy : CheckImp, IPolicy
    {
        public L_KEY_LKPolicy()
        {
        }

        public bool Check(string device, out string reason)
        {
            reason = string.Empty;
            return true;
        }
    }

    public class L_KEY_ULPolicy : CheckImp, IPolicy
    {
        public L_KEY_ULPolicy()
        {
        }

        public bool Check(string device, out string reason)
        {
            reason = string.Empty;
            return true;
        }
    }

    /// <summary>
    /// Accepts every device; the constructor stores nothing.
    /// </summary>
    public class MAP_SPolicy : CheckImp,IPolicy
    {
        public MAP_SPolicy()
        {

        }

        public bool Check(string device, out string reason)
        {
            reason = string.Empty;
            return true;
        }
    }

    public class MAP_S1Policy : CheckImp,IPolicy
    {
        public MAP_S1Policy()
        {

        }

        public bool Check(string device, out string reason)
        {
            reason = string.Empty;
            return true;
        }
    }

    public class MAP_S2Policy : CheckImp,IPolicy
    {
        public MAP_S2Policy()
        {

        }
        public bool Check(string device, out string reason)
        {
            reason = string.Empty;
            return true;
        }
    }

    /// <summary>
    /// Unconditional pass, identical to the other policies.
    /// </summary>
    public class WAFLOSTPolicy : CheckImp,IPolicy
    {
        public WAFLOSTPolicy()
        {

        }

        public bool Check(string device, out string reason)
        {
            reason = string.Empty;
            return true;
        }
    }

    public class ALIGNNGPolicy : CheckImp, IPolicy
    {
        public ALIGNNGPolicy()
        {
        }

        public bool Check(string device, out string reason)
        {
            reason = string.Empty;
            return true;
        }
    }

    /// <summary>
    /// No field or argument affects the outcome here either.
    /// </summary>
    public class DRIVERPolicy : CheckImp,IPolicy
    {
        public DRIVERPolicy()
        {

        }

        public bool Check(string device, out string reason)
        {
            reason = string.Empty;
            return true;
        }
    }

    public class DRPOWERDOWNPolicy : CheckImp, IPolicy
    {
        public DRPOWERDOWNPolicy()
        {
        }

        public bool Check(string device, out string reason)
        {
            reason = string.Empty;
            return true;
        }
    }

    /// <summary>
    /// Always reports the device as passing, with an empty reason.
    /// </summary>
    public class HARDWAREPolicy : CheckImp, IPolicy
    {
        public HARDWAREPolicy()
        {
        }

        public bool Check(string device, out string reason)
        {
            reason = string.Empty;
            return true;
        }
    }
    public class INTERNALPolicy : CheckImp, IPolicy
    {
        public INTERNALPolicy()
        {
        }

        public bool Check(string device, out string reason)
        {
            reason = string.Empty;
            return true;
        }
    }

    /// <summary>
    /// Same body as the rest: reason empty, result true.
    /// </summary>
    public class CRSWAFPolicy : CheckImp,IPolicy
    {
        public CRSWAFPolicy()
        {

        }
        public bool Check(string device, out string reason)
        {
            reason = string.Empty;
            return true;
        }
    }

    public class THICKWAFPolicy : CheckImp, IPolicy
    {
        public THICKWAFPolicy()
        {
        }

        public bool Check(string device, out string reason)
        {
            reason = string.Empty;
            return true;
        }
    }

    public class THINWAFPolicy : CheckImp, IPolicy
    {
        public THINWAFPolicy()
        {
        }

        public bool Check(string device, out string reason)
        {
            reason = string.Empty;
            return true;
        }
    }

    /// <summary>
    /// Accepts any device, including an empty or null name.
    /// </summary>
    public class DBLWAFPolicy : CheckImp,IPolicy
    {
        public DBLWAFPolicy()
        {

        }

        public bool Check(string device, out string reason)
        {
            reason = string.Empty;
            return true;
        }
    }

    public class BOWWAFPolicy : CheckImp,IPolicy
    {
        public BOWWAFPolicy()
        {

        }


        public bool Check(string device, out string reason)
        {
            reason = string.Empty;
            return true;
        }
    }

    /// <summary>
    /// Check passes unconditionally, like every other class in the set.
    /// </summary>
    public class E84_TIMEOUTxPolicy : CheckImp,IPolicy
    {
        public E84_TIMEOUTxPolicy()
        {

        }

        public bool Check(string device, out string reason)
        {
            reason = string.Empty;
            return true;
        }
    }

    public class E84_CS_VALIDPolicy : CheckImp,IPolicy
    {
        public E84_CS_VALIDPolicy()
        {

        }

        public bool Check(string device, out string reason)
        {
            reason = string.Empty;
            return true;
        }

    }

    /// <summary>
    /// Last class in the set; like each earlier one, Check leaves reason empty and returns true.
    /// </summary>
    public class READFAILPolicy : CheckImp, IPolicy
    {
        public READFAILPolicy()
        {
        }

        public bool Check(string device, out string reason)
        {
            reason = string.Empty;
            return true;
        }
    }
}
