/*
 * Build walks the records in the envelope's response and adds a status for each to the response
 * payload before anything can fail, so every record is reported. Records already in this batch, or
 * already stored for the same origem, are skipped. The rest have their date, codes and numbers
 * parsed by Data, Codigo and Numero, and are then validated. Any exception from those helpers or
 * from Valida is caught per record and turns only that record's status into an error.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Constants.Constants;
using DataAccess.Context;
using Domain.Frota;
using Infra.TypeExtension;
using LandeVo;

namespace Domain.TortaRix
{
    /// <summary>
    /// Monta os abastecimentos recebidos de um servidor de abastecimentos. Os códigos do posto, do
    /// combustível e do veículo são os Ids do local de armazenagem, do item de estoque e do item do
    /// imobilizado. Cada registro recebido ganha um status no payload de resposta: SUCESSO (também o já
    /// importado, que não é montado de novo) ou ERRO com o motivo. Devolve só os abastecimentos aceitos.
    /// </summary>
    public class AbastecimentoDeCombustivelBuilder
    {
        /// <summary>
        /// Used for the duplicate lookup and handed to every built abastecimento.
        /// </summary>
        private readonly Repositorio repositorio;

        public AbastecimentoDeCombustivelBuilder(Repositorio repositorio)
        {
            this.repositorio = repositorio;
        }

        public List<AbastecimentoDeCombustivelBO> Build(AbastecimentosEnvelopeDTO envelope, string origem = OrigensDeAbastecimentos.TortaRix)
        {
            var abastecimentos = new List<AbastecimentoDeCombustivelBO>();
            // A missing response yields no records and an empty result. When there is at least one
            // record, AbastecimentosPayload and its list must already exist.
            foreach (var registro in envelope.AbastecimentosResponse?.Abastecimentos ?? new List<AbastecimentoDTO>())
            {
                // The status starts as success and is added before the try, so the catch only has
                // to change this same object.
                var status = new AbastecimentoStatusDTO { Id = registro.Id, Status = StatusAbastecimento.Sucesso };
                envelope.AbastecimentosPayload.Abastecimentos.Add(status);
                try
                {
                    // A skipped repeat keeps its success status and is not added again.
                    if (abastecimentos.Any(a => a.IdExterno == registro.Id) || repositorio.AbastecimentosDeCombustiveis.ConsultaAbastecimento(origem, registro.Id) != null)
                        continue;
                    var abastecimento = new AbastecimentoDeCombustivelBO
                    {
                        Repositorio = repositorio,
                        Origem = origem,
                        IdExterno = registro.Id,
                        DataReferencia = Data(registro.DataInicio, registro.HoraInicio),
                        IdLocalDeArmazenagem = Codigo("Posto", registro.Posto?.Codigo, registro.Posto?.Nome),
                        IdItemDeEstoque = Codigo("Combustível", registro.Combustivel?.Codigo, registro.Combustivel?.Descricao),
                        IdItemDeImobilizado = Codigo("Veículo", registro.Veiculo?.Codigo, registro.Veiculo?.Placa ?? registro.Veiculo?.Nome),
                        Quantidade = Numero(registro.Volume) ?? 0,
                        Odometro = Numero(registro.Odometro),
                        Horimetro = Numero(registro.Horimetro),
                        Motorista = registro.Motorista?.Nome
                    };
                    abastecimento.Valida();
                    abastecimentos.Add(abastecimento);
                }
                catch (Exception ex)
                {
                    status.Status = StatusAbastecimento.Erro;
                    // Example: record 42 whose posto has code "X1" and name "Central" gets
                    // "Abastecimento 42: Posto X1 (Central) sem código válido!".
                    status.MotivoErro = string.Format("Abastecimento {0}: {1}", registro.Id, ex.Message);
                }
            }
            return abastecimentos;
        }

        private static DateTime Data(string data, string hora)
        {
            // With an hour, the text becomes date, space, hour, and the pattern gains HH:mm.
            // Without one, only dd/MM/yyyy is tried.
            var texto = string.IsNullOrWhiteSpace(hora) ? data : data + " " + hora;
            return texto.ToDateTime(string.IsNullOrWhiteSpace(hora) ? "dd/MM/yyyy" : "dd/MM/yyyy HH:mm")
                ?? throw new InvalidOperationException(string.Format("Data inválida: {0}!", texto));
        }

        private static int Codigo(string tipo, string codigo, string nome)
        {
            // Invariant integer parsing allows surrounding spaces and a sign, so " 12 " gives 12.
            // A null, empty or "12a" code throws, with the tipo and nome in the message.
            if (int.TryParse(codigo, NumberStyles.Integer, CultureInfo.InvariantCulture, out var id))
                return id;
            throw new InvalidOperationException(string.Format("{0} {1} ({2}) sem código válido!", tipo, codigo, nome));
        }

        private static decimal? Numero(string valor)
        {
            if (string.IsNullOrWhiteSpace(valor))
                return null;
            // Commas become dots before the invariant parse, so "12,5" gives 12.5. A value with
            // both separators, such as "1.234,5", turns into "1.234.5" and throws, which marks
            // that record as an error.
            return decimal.Parse(valor.Trim().Replace(',', '.'), NumberStyles.Number, CultureInfo.InvariantCulture);
        }
    }
}
