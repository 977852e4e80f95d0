// Stand-in for UnityEngine.Assertions (Unity engine, not available here): src only imports the namespace.
namespace UnityEngine.Assertions
{
    // A namespace exists in an assembly only through a type.
    public static partial class Assert { }
}
