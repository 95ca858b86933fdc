using System;
using DataTransfer.DTO;
using Domain.Administracao;
using Newtonsoft.Json;

namespace Domain.Estoques
{
    /// <summary>
    /// Balança de pesagem. Bloqueada (usuário e hora do bloqueio) enquanto um usuário a usa offline.
    /// </summary>
    public class BalancaBO : BasicBO
    {
        public string Nome { get; set; }
        public DateTime? DataEHoraDoBloqueio { get; set; }
        public int? IdUsuarioBloqueador { get; set; }

        [JsonIgnore]
        public UsuarioBO UsuarioBloqueador
        {
            get { return IdUsuarioBloqueador == null ? null : Repositorio?.Usuarios.ConsultaUsuario(IdUsuarioBloqueador.Value); }
        }

        /// <summary>Copia o cadastro; o bloqueio muda só pelas operações de bloqueio.</summary>
        public void Atualiza(BalancaDTO dto)
        {
            if (string.IsNullOrWhiteSpace(dto.Nome))
                throw new InvalidOperationException("Informe o nome da balança!");
            Nome = dto.Nome.Trim();
        }
    }
}
