/*
 * Names the four status strings matching those listed for AbastecimentoStatusDTO.Status.
 */
namespace LandeVo
{
    public class StatusAbastecimento
    {
        public const string Sucesso = "SUCESSO";
        public const string Erro = "ERRO";
        public const string Pendente = "PENDENTE";
        public const string Revertido = "REVERTIDO";
    }
}
