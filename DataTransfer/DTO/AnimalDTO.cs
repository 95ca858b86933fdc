/*
 * AnimalDTO declares no members, so it carries no data at all.
 */
namespace DataTransfer.DTO
{
    public class AnimalDTO
    {
    }
}
