/*
 * Typed wrapper over ParametrosDeIntegracaoBO: both methods delegate to the base and fix the DTO
 * type to this integration's own.
 */
using DataTransfer.DTO;

namespace Domain.TortaRix
{
    public class ParametrosDeIntegracaoTortaRixBO : ParametrosDeIntegracaoBO
    {
        public void Atualiza(ParametrosDeIntegracaoTortaRixDTO dto)
        {
            base.Atualiza(dto);
        }

        public ParametrosDeIntegracaoTortaRixDTO GeraDTO()
        {
            return GeraDTO<ParametrosDeIntegracaoTortaRixDTO>();
        }
    }
}
