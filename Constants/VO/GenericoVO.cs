/*
 * A class with no members.
 */
namespace Constants.VO
{
    public class GenericoVO
    {
    }
}
