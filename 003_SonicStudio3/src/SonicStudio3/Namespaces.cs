// Namespaces that files import but that hold nothing this program uses.
namespace Lang { }
namespace AppControl { }
namespace Interop.ProfileSwitcherLib { }
namespace SonicStudio3.Properties { }
namespace SonicStudio { }
