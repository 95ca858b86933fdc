using System.Collections.Generic;
using DataAccess.Context;
using Domain.IRPF;

namespace DataAccess.Repository
{
    public class ExportacaoEFDRepository : BasicRepository<ExportacaoEFDBO>
    {
        public ExportacaoEFDRepository(Repositorio repositorio) : base(repositorio)
        {
        }

        public void SalvaExportacao(ExportacaoEFDBO exportacao)
        {
            Inclui(exportacao);
        }

        public void ExcluiExportacoes(List<int> ids)
        {
            Tabela.RemoveAll(e => ids.Contains(e.Id));
        }
    }
}
