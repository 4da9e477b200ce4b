// Namespaces that match files import but that hold none of the types those files use; they are
// declared here so the using directives resolve.
namespace AlmeLio { }
namespace NorvoLor.StaticConstants { }
namespace TipsObjects { }
namespace Velverix.Victory { }
namespace PartyGameSoccer.Ingame { }
