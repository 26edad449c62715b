/*
 * Immutable name and value string pair, both fixed by the constructor and exposed only through
 * read-only properties.
 */
namespace SELROVIA.Config.Data
{
    public class DataLine
    {
        readonly string name;
        readonly string value;

        public DataLine(string name, string value)
        {
            this.name = name;
            this.value = value;
        }

        public string Name
        {
            get { return name; }
        }
        public string Value
        {
            get { return value; }
        }
    }
}
