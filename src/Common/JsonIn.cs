/*
 * Plain request message: token, type, query, a count and arguments.
 */
namespace Normetro.Frame.Common
{
    public class JsonIn
    {
        public string token;
        public string type;
        public string query;
        public int rsts;
        public object[] args;
    }
}
