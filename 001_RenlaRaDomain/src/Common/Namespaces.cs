// Namespaces that files of this assembly name in a using directive but that hold no type here.
// Declaring them lets those directives resolve inside this assembly.
namespace RenlaRa.Domain.Common.Events { }
namespace RenlaRa.Domain.Shared.Exceptions { }
