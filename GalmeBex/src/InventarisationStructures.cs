// Namespace GalmeBex.InventarisationStructures. ReturnToSupplier.cs (OA_BusinessObject) imports
// it but uses no type from it; a namespace exists in an assembly only through a type, so it
// holds one empty internal class and nothing else.
namespace GalmeBex.InventarisationStructures
{
    static class NamespaceHolder
    {
    }
}
