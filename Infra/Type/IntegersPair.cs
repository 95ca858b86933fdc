/*
 * Declares an empty class with no fields, members or behaviour.
 */
namespace Infra.Type
{
    public class IntegersPair
    {
    }
}
