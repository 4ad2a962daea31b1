/*
 * Declares an empty class with only a default constructor.
 */
namespace Normetro.Frame.Common
{
    public class Class1
    {
        public Class1()
        {
        }
    }
}
