/*
 * MDFe record: state registration, number, series, issue date, environment, start and end UF,
 * plate, situation and access key, plus lists of CTe and driver ids.
 */
using System;
using System.Collections.Generic;

namespace DataTransfer.DTO
{
    public class MDFeDTO
    {
        public int Id { get; set; }
        public int IdInscricaoEstadual { get; set; }
        public string NumeroDoManifesto { get; set; }
        public string Serie { get; set; }
        public DateTime DataDeEmissao { get; set; }
        public string Ambiente { get; set; }
        public string UFDeInicio { get; set; }
        public string UFDeFim { get; set; }
        public string PlacaDoVeiculo { get; set; }
        public string Situacao { get; set; }
        public string ChaveDeAcesso { get; set; }
        /// <summary>
        /// Neither id list has an initializer, so both are null until assigned.
        /// </summary>
        public List<int> IdsCTes { get; set; }
        public List<int> IdsCondutores { get; set; }
    }
}
