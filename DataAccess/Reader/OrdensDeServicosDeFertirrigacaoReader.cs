using Constants.Constants;

namespace DataAccess.Reader
{
    /// <summary>As fichas de fertirrigação: as de defensivos, com os insumos da classe dos fertilizantes.</summary>
    public class OrdensDeServicosDeFertirrigacaoReader : OrdensDeServicosDeDefensivosReader
    {
        protected override string Classe
        {
            get { return ClassesDeEstoque.Fertilizantes; }
        }
    }
}
