using System;
using System.Linq;
using Domain.Compras;
using Domain.interfaces;

namespace BusinessObjects.service
{
    /// <summary>Regras das compras da gestão de frotas: cada item é para um bem do imobilizado (veículo ou máquina) que existe.</summary>
    public class ValidacaoDeComprasFrotasService
    {
        private readonly IRepositorio repositorio;

        public ValidacaoDeComprasFrotasService(IRepositorio repositorio)
        {
            this.repositorio = repositorio;
        }

        public void Valida(NotaFiscalDeCompraBO nota)
        {
            foreach (var item in nota.Itens)
            {
                if (item.IdItemDeImobilizado == null)
                    throw new Exception("O item " + item.Especificacoes + " da compra de frotas não informa o veículo ou máquina!");
                if (repositorio.ItensDoImobilizado.Consulta(item.IdItemDeImobilizado.Value) == null)
                    throw new Exception("O veículo ou máquina do item " + item.Especificacoes + " não foi encontrado!");
            }
        }
    }
}
