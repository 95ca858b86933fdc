/*
 * Holds a federative state's abbreviation and name plus, for the homologation and production
 * environments, a nullable numeric id and a text value each. Every property is a plain field read
 * paired with a guarded write that reports the change through OnPropertyChanged inherited from
 * BasicBO, passing the matching PropertyNames entry.
 */
using System;

namespace Domain.Financeiro
{
    /// <summary>
    /// Business object for one federative state; every setter raises OnPropertyChanged only when the
    /// stored value really differs, so assigning the same value twice raises nothing.
    /// </summary>
    public class UnidadeDaFederacaoBO : BasicBO
    {
        private string _Sigla;
        private string _Nome;
        private int? _IdCsrtNFeHomologacao;
        private int? _IdCsrtNFeProducao;
        private string _CsrtNFeHomologacao;
        private string _CsrtNFeProducao;

        public string Sigla
        {
            get { return _Sigla; }
            set
            {
                // Ordinal comparison is case-sensitive, so changing "sp" to "SP" counts as a
                // change and raises, while null replaced by null returns early.
                if (string.Equals(_Sigla, value, StringComparison.Ordinal))
                    return;

                // The field is stored before notifying, so handlers that read Sigla during the
                // event already see the new value.
                _Sigla = value;
                OnPropertyChanged(PropertyNames.Sigla);
            }
        }

        public string Nome
        {
            get { return _Nome; }
            set
            {
                if (string.Equals(_Nome, value, StringComparison.Ordinal))
                    return;

                _Nome = value;
                OnPropertyChanged(PropertyNames.Nome);
            }
        }

        public int? IdCsrtNFeHomologacao
        {
            get { return _IdCsrtNFeHomologacao; }
            set
            {
                // Lifted nullable equality treats null == null as equal, while null versus 5 is
                // unequal, so assigning 5 over null raises.
                if (_IdCsrtNFeHomologacao == value)
                    return;

                _IdCsrtNFeHomologacao = value;
                OnPropertyChanged(PropertyNames.IdCsrtNFeHomologacao);
            }
        }

        public int? IdCsrtNFeProducao
        {
            get { return _IdCsrtNFeProducao; }
            set
            {
                if (_IdCsrtNFeProducao == value)
                    return;

                _IdCsrtNFeProducao = value;
                OnPropertyChanged(PropertyNames.IdCsrtNFeProducao);
            }
        }

        public string CsrtNFeHomologacao
        {
            get { return _CsrtNFeHomologacao; }
            set
            {
                if (string.Equals(_CsrtNFeHomologacao, value, StringComparison.Ordinal))
                    return;

                _CsrtNFeHomologacao = value;
                OnPropertyChanged(PropertyNames.CsrtNFeHomologacao);
            }
        }

        public string CsrtNFeProducao
        {
            get { return _CsrtNFeProducao; }
            set
            {
                // Same ordinal rule as Sigla: an empty string replacing null is a change.
                if (string.Equals(_CsrtNFeProducao, value, StringComparison.Ordinal))
                    return;

                _CsrtNFeProducao = value;
                OnPropertyChanged(PropertyNames.CsrtNFeProducao);
            }
        }
    }
}
