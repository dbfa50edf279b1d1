// Stand-in for the maker's OS services library (Velneto.LorsaTix.OS), which cannot be had:
// only the members that the wizard calls.
namespace Velneto.LorsaTix.OS.Xml
{
    public class OsXmlTask
    {
        public class Argument
        {
            public string Name { get; set; }
            public string Value { get; set; }
        }
    }
}
