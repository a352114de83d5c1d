// Own namespaces that files import but that hold no type of their own.
namespace EFEM.RT.Interface { }
namespace EFEM.RT.Robots { }
namespace EFEM.RT.Services { }
namespace EFEM.RT.Assistant { }
namespace EFEM.RT.Recovery { }
namespace EFEM.RT.Module { }
namespace EFEM.RT.Modules.EfemR1.PMC { }
