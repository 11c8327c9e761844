// Stand-in for Easy Save 2: the scripts import its namespace and call nothing in it.
namespace ES2
{
    internal static class NamespaceHolder { }
}
