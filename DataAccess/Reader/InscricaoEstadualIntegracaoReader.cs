/*
 * Lists active state registrations sorted by id, with company id, number and the city and state of
 * their address.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DataAccess.Context;
using DataTransfer.DTO;
using Domain.ContabilidadeGerencial;

namespace DataAccess.Reader
{
    public class InscricaoEstadualIntegracaoReader
    {
        public List<InscricaoEstadualIntegracaoDTO> ListaInscricoesEstaduaisAtivas()
        {
            // The null-conditional chain leaves Cidade or Estado null when the address,
            // municipality or state is missing.
            return WorkingUnit.GetDb().Banco.Tabela<InscricaoEstadualBO>().Where(i => i.Ativa).OrderBy(i => i.Id)
                .Select(i => new InscricaoEstadualIntegracaoDTO { Id = i.Id, IdEmpresa = i.IdEmpresa, Numero = i.Numero, Cidade = i.Endereco?.Municipio?.Nome, Estado = i.Endereco?.Municipio?.Estado?.Sigla })
                .ToList();
        }
    }
}
