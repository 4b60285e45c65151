// Stand-in for Prism CAL v2 (Microsoft.Practices.Composite.Presentation.Commands): the program only has usings of it, so one public type keeps the namespace visible.
namespace Microsoft.Practices.Composite.Presentation.Commands
{
    public static class NamespacePlaceholder
    {
    }
}
