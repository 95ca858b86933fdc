/*
 * Declares ObservacoesDeFaturavelDTO in DataTransfer.DTO, a class with no members.
 */
namespace DataTransfer.DTO
{
    public class ObservacoesDeFaturavelDTO
    {
    }
}
