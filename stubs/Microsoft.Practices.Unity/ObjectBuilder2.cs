// Stand-in for Unity 1.2's ObjectBuilder2 namespace: the program only has a using of it, so one public type keeps it visible.
namespace Microsoft.Practices.ObjectBuilder2
{
    public static class NamespacePlaceholder
    {
    }
}
