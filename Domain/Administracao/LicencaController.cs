using System;

namespace Domain.Administracao
{
    /// <summary>
    /// Verificação da licença de uso da instalação. Esta instalação não tem licença, por isso a
    /// verificação sempre recusa.
    /// </summary>
    public class LicencaController
    {
        public void Valida()
        {
            throw new InvalidOperationException("Licença de uso não encontrada: esta instalação não está licenciada. Acesso negado!");
        }
    }
}
