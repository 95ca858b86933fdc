using System;
using System.Collections.Generic;

namespace DataTransfer.DTO
{
    /// <summary>Os dias com eventos de integração, por ano e mês, com o número de eventos e de exceções.</summary>
    public class ArvoreDeEventosDTO
    {
        public List<AnoDTO> Anos { get; set; } = new List<AnoDTO>();

        public class AnoDTO
        {
            public int Ano { get; set; }
            public List<MesDTO> Meses { get; set; } = new List<MesDTO>();
        }

        public class MesDTO
        {
            public int Mes { get; set; }
            public List<DiaDTO> Dias { get; set; } = new List<DiaDTO>();
        }

        public class DiaDTO
        {
            public DateTime Data { get; set; }
            public int NumeroDeEventos { get; set; }
            public int NumeroDeExcecoes { get; set; }
        }
    }
}
