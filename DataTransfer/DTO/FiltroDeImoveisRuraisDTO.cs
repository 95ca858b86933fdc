/*
 * Declares a public class with no members, so it carries no criteria.
 */
namespace DataTransfer.DTO
{
    public class FiltroDeImoveisRuraisDTO
    {
    }
}
