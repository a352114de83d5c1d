// Stand-in for the external equipment framework (Aitex.Core.WCF): plain; no service is hosted here.
using System;
using Aitex.Core.Util;

namespace Aitex.Core.WCF
{
    public class WcfServiceManager : Singleton<WcfServiceManager>
    {
        public void Initialize(Type[] serviceTypes) { }
        public void Terminate() { }
    }
}
