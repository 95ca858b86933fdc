/*
 * Fetches, saves and matches customers and suppliers. The match compares documents by their digits
 * only, so punctuation in stored or given values does not matter.
 */
using System.Linq;
using DataAccess.Context;
using Domain.ContabilidadeGerencial;

namespace DataAccess.Repository
{
    public class ClienteFornecedorRepository : BasicRepository<ClienteFornecedorBO>
    {
        public ClienteFornecedorRepository(Repositorio repositorio) : base(repositorio)
        {
        }

        public ClienteFornecedorBO Consulta(int id)
        {
            return ConsultaPorId(id);
        }

        /// <summary>O cadastro com o CNPJ (ou, sem ele, o CPF) e a inscrição estadual dados, ou null.</summary>
        public ClienteFornecedorBO ConsultaPeloCnpjCpfInscricaoEstadual(string cnpj, string cpf, string inscricaoEstadual)
        {
            // Null or blank gives null; otherwise every non-digit is dropped, so "12.345-6"
            // becomes "123456".
            string digitos(string valor) => string.IsNullOrWhiteSpace(valor) ? null : new string(valor.Where(char.IsDigit).ToArray());
            var documento = digitos(cnpj) ?? digitos(cpf);
            // With neither CNPJ nor CPF no search is made.
            if (documento == null)
                return null;
            // The cadastro's CNPJ is used, or its CPF when CNPJ is null. The inscrições estaduais
            // must also match by digits, and two blank ones count as equal because both give null.
            return Linhas.FirstOrDefault(c => digitos(c.Cnpj ?? c.Cpf) == documento && digitos(c.InscricaoEstadual) == digitos(inscricaoEstadual));
        }

        public void Salva(ClienteFornecedorBO clienteFornecedor)
        {
            Inclui(clienteFornecedor);
        }
    }
}
