/*
 * Declares an empty class with no fields, members or behaviour.
 */
namespace Domain.entity
{
    public class FolhaDeServicos
    {
    }
}
