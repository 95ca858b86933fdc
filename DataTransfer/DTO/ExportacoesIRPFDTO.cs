/*
 * ExportacoesIRPFDTO has no members, so its instances carry no data.
 */
namespace DataTransfer.DTO
{
    public class ExportacoesIRPFDTO
    {
    }
}
