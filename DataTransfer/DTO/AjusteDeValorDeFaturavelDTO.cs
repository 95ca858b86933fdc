/*
 * Declares AjusteDeValorDeFaturavelDTO without any members, so its instances carry no data.
 */
namespace DataTransfer.DTO
{
    public class AjusteDeValorDeFaturavelDTO
    {
    }
}
