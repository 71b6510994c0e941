// Stand-in for the code's own hidden string table, which is missing. It decodes nothing: each
// number gives a marker made only of that number, so distinct numbers stay distinct strings.
namespace A
{
    internal static class ce71e2c32c2ef2c909d68c64a7a9b9335
    {
        internal static string c545c576ba572c805d952551d9aaa738a(int id)
        {
            return "#" + id;
        }
    }
}
