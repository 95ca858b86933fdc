/*
 * Holds one reference-rate value for a date, raising a change notification through the base class
 * only when a setter gets a different value; Atualiza copies a transfer object's fields in through
 * those setters.
 */
using System;
using DataTransfer.DTO;

namespace Domain.Financeiro
{
    public class ValorDeTaxaReferencialBO : BasicBO
    {
        private int _idTaxa;

        private DateTime _dataDeReferencia;

        private decimal _valor;

        public int IdTaxa
        {
            get
            {
                return this._idTaxa;
            }
            set
            {
                // Returning early on an equal value keeps OnPropertyChanged from firing when
                // nothing changed.
                if (_idTaxa == value) return;
                _idTaxa = value;
                OnPropertyChanged(PropertyNames.IdTaxa);
            }
        }

        public DateTime DataDeReferencia
        {
            get
            {
                return this._dataDeReferencia;
            }
            set
            {
                if (DateTime.Equals(_dataDeReferencia, value)) return;
                _dataDeReferencia = value;
                OnPropertyChanged(PropertyNames.DataDeReferencia);
            }
        }

        public decimal Valor
        {
            get
            {
                return this._valor;
            }
            set
            {
                if (decimal.Equals(_valor, value)) return;
                _valor = value;
                OnPropertyChanged(PropertyNames.Valor);
            }
        }

        /// <summary>
        /// Assigns through the properties, not the fields, so each changed value raises its own
        /// notification (date, then rate id, then value) and unchanged ones raise none.
        /// </summary>
        public void Atualiza(ValoresDeTaxaReferencialDTO.ValorDTO valorDTO)
        {
            this.DataDeReferencia = valorDTO.DataDeReferencia;
            this.IdTaxa = valorDTO.IdTaxa;
            this.Valor = valorDTO.Valor;
        }
    }
}
