// Stand-in for the provider runtime's Devart.Data.Schema namespace, which the design files import
// but whose members they do not call.
namespace Devart.Data.Schema
{
  internal static class SchemaNamespace { }
}
