/*
 * Typed front for the shared integration parameters: Atualiza and GeraDTO forward to the base
 * class using the integration's own DTO type.
 */
using DataTransfer.DTO;

namespace Domain.Nuntec
{
    public class ParametrosDeIntegracaoNuntecBO : ParametrosDeIntegracaoBO
    {
        public void Atualiza(ParametrosDeIntegracaoNuntecDTO dto)
        {
            base.Atualiza(dto);
        }

        public ParametrosDeIntegracaoNuntecDTO GeraDTO()
        {
            return GeraDTO<ParametrosDeIntegracaoNuntecDTO>();
        }
    }
}
