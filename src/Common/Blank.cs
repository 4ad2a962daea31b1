/*
 * Declares an empty internal subclass of BarcodeCommon that adds no members.
 */
namespace Normetro.Frame.Common
{
    internal class Blank : BarcodeCommon
    {
    }
}
