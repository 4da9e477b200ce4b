// Namespaces that files of the tree import but that hold none of the types those files use; they
// are declared here so the using directives resolve.
namespace BravoRo.Announcements { }
namespace BravoRo.Starfruit { }
namespace BravoRo.Utilities { }
namespace BravoRo.Utilities.Data { }
namespace BravoRo.Utilities.Starfruit { }
namespace Velverix.GamePlay { }
