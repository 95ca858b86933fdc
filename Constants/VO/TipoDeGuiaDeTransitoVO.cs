/*
 * The agricultural transit guide types, each a name with an integer code, with a lookup by name.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Constants.VO
{
    /// <summary>Tipos de guia de trânsito agropecuária (tpGuia da NF-e).</summary>
    public class TipoDeGuiaDeTransitoVO
    {
        public static readonly List<TipoDeGuiaDeTransitoVO> Tipos = new List<TipoDeGuiaDeTransitoVO>
        {
            new TipoDeGuiaDeTransitoVO("GTA", 1), new TipoDeGuiaDeTransitoVO("TTA", 2), new TipoDeGuiaDeTransitoVO("DTA", 3),
            new TipoDeGuiaDeTransitoVO("ATV", 4), new TipoDeGuiaDeTransitoVO("PTV", 5), new TipoDeGuiaDeTransitoVO("GTV", 6),
            new TipoDeGuiaDeTransitoVO("GF", 7)
        };

        public string Nome { get; }
        public int Codigo { get; }

        /// <summary>
        /// Private, so the seven entries in Tipos are the only instances.
        /// </summary>
        private TipoDeGuiaDeTransitoVO(string nome, int codigo)
        {
            Nome = nome;
            Codigo = codigo;
        }

        public static TipoDeGuiaDeTransitoVO Tipo(string nome)
        {
            // Matches the name exactly and case-sensitively, so "gta" throws; the message includes
            // the name that was given.
            return Tipos.FirstOrDefault(t => t.Nome == nome) ?? throw new InvalidOperationException("Tipo de guia de trânsito inválido: " + nome + "!");
        }
    }
}
