/*
 * Reads and writes production pallets with their boxes, which sit in a separate box table and are
 * joined in by pallet Id on every read. Saving a detailed pallet rewrites its box rows and numbers
 * new boxes from a counter kept in a system parameter row, never at or below the highest stored
 * box Id.
 */
using System.Collections.Generic;
using System.Linq;
using DataAccess.Context;
using Domain.Packing;
using Domain.Administracao;

namespace DataAccess.Repository
{
    /// <summary>
    /// Pallets da produção; as caixas ficam na sua tabela e são postas em CaixasDetalhadas na consulta.
    /// Os Ids das caixas vêm de uma sequência (o parâmetro ULTIMO_ID_DE_CAIXA_PACKING), que não volta atrás.
    /// </summary>
    public class PalletDaProducaoPackingRepository : BasicRepository<PalletDaProducaoPackingBO>
    {
        private const string SequenciaDasCaixas = "ULTIMO_ID_DE_CAIXA_PACKING";

        public PalletDaProducaoPackingRepository(Repositorio repositorio) : base(repositorio)
        {
        }

        private static List<CaixaDePalletDaProducaoPackingBO> TabelaDeCaixas
        {
            get { return WorkingUnit.GetDb().Banco.Tabela<CaixaDePalletDaProducaoPackingBO>(); }
        }

        /// <summary>
        /// Null passes through; otherwise CaixasDetalhadas is replaced by a fresh list of the
        /// matching stored boxes, so unsaved edits to the old list are dropped.
        /// </summary>
        private PalletDaProducaoPackingBO ComCaixas(PalletDaProducaoPackingBO pallet)
        {
            if (pallet != null)
                pallet.CaixasDetalhadas = TabelaDeCaixas.Where(c => c.IdPalletDaProducao == pallet.Id).ToList();
            return pallet;
        }

        public List<CaixaDePalletDaProducaoPackingBO> ListaCaixasDeEmbaladeira(int idEmbaladeira)
        {
            return TabelaDeCaixas.Where(c => c.IdEmbaladeira == idEmbaladeira).ToList();
        }

        public IEnumerable<CaixaDePalletDaProducaoPackingBO> ListaCaixas(List<int> idsCaixas)
        {
            return TabelaDeCaixas.Where(c => idsCaixas.Contains(c.Id)).ToList();
        }

        public PalletDaProducaoPackingBO ConsultaPalletDaProducao(int id)
        {
            return ComCaixas(ConsultaPorId(id));
        }

        public List<PalletDaProducaoPackingBO> ListaPalletsDaProducao(List<int> idsPallets)
        {
            return Linhas.Where(p => idsPallets.Contains(p.Id)).Select(ComCaixas).ToList();
        }

        public IEnumerable<PalletDaProducaoPackingBO> ListaPalletsDaOrdem(int idOrdem)
        {
            return Linhas.Where(p => p.IdOrdemDeProducao == idOrdem).Select(ComCaixas).ToList();
        }

        /// <summary>Só a linha do pallet; as caixas gravadas ficam como estão.</summary>
        public void SalvaPalletDaProducaoCabecalho(PalletDaProducaoPackingBO pallet)
        {
            Inclui(pallet);
        }

        public void SalvaPalletsDaProducaoCabecalho(IEnumerable<PalletDaProducaoPackingBO> pallets)
        {
            foreach (var pallet in pallets)
                Inclui(pallet);
        }

        /// <summary>O pallet e as suas caixas: as que saíram da lista são excluídas e as sem Id recebem um da sequência.</summary>
        public void SalvaPalletDaProducaoDetalhado(PalletDaProducaoPackingBO pallet)
        {
            // CaixasDetalhadas must not be null; pallet.Id is read only after Inclui, and that
            // value is stamped on every box.
            Inclui(pallet);
            // Id 0 marks a new box; new boxes take the reserved Ids in list order.
            var novas = pallet.CaixasDetalhadas.Where(c => c.Id == 0).ToList();
            var ids = new Queue<int>(GeraIdsDeNovasCaixas(novas.Count));
            novas.ForEach(c => c.Id = ids.Dequeue());
            var caixas = TabelaDeCaixas;
            var idsCaixas = pallet.CaixasDetalhadas.Select(c => c.Id).ToList();
            // Drops this pallet's stored boxes and any row sharing an Id with the list, so removed
            // boxes vanish, boxes taken from another pallet move instead of doubling, and the
            // re-add below creates no duplicates.
            caixas.RemoveAll(c => c.IdPalletDaProducao == pallet.Id || idsCaixas.Contains(c.Id));
            foreach (var caixa in pallet.CaixasDetalhadas)
            {
                caixa.IdPalletDaProducao = pallet.Id;
                caixas.Add(caixa);
            }
        }

        /// <summary>Reserva Ids de caixas, acima das caixas gravadas e dos Ids já reservados; vale sem transação.</summary>
        public List<int> GeraIdsDeNovasCaixas(int quantidade)
        {
            var parametros = WorkingUnit.GetDb().Banco.Tabela<ParametroDeSistemaBO>();
            var sequencia = parametros.FirstOrDefault(p => p.Nome == SequenciaDasCaixas);
            // First use creates the counter row with the next parameter Id, which is 1 on an empty
            // table.
            if (sequencia == null)
            {
                sequencia = new ParametroDeSistemaBO { Id = parametros.Select(p => p.Id).DefaultIfEmpty().Max() + 1, Nome = SequenciaDasCaixas, Valor = "0" };
                parametros.Add(sequencia);
            }
            // E.g. counter 40, highest box 52 and quantidade 3 give Ids 53, 54, 55 and store 55; a
            // non-integer Valor makes int.Parse throw, and a negative quantidade throws in
            // Enumerable.Range before the counter changes.
            var ultimo = System.Math.Max(int.Parse(sequencia.Valor), TabelaDeCaixas.Select(c => c.Id).DefaultIfEmpty().Max());
            var ids = Enumerable.Range(ultimo + 1, quantidade).ToList();
            sequencia.Valor = (ultimo + quantidade).ToString();
            // Submits before returning; quantidade 0 returns no Ids yet may still lift the counter
            // to the highest box Id.
            Repositorio.SubmitChanges();
            return ids;
        }

        public void ExcluiCaixasDoPallet(int idPallet)
        {
            TabelaDeCaixas.RemoveAll(c => c.IdPalletDaProducao == idPallet);
        }

        public void ExcluiPalletDaProducao(int idPallet)
        {
            // Removes only the pallet row; its boxes stay in the box table unless
            // ExcluiCaixasDoPallet is also called.
            Remove(idPallet);
        }
    }
}
