/*
 * Builds the EFD text for one company and one calendar month in a single pass. Exporta validates
 * the request, then loads purchase notes, emitted NF-e and their participants through a new
 * Repositorio. It appends registers block by block, in file order, through Registro into the
 * shared linhas list. FechaBloco and FechaArquivo count lines already in that list, so each must
 * run right after its block's last register, and FechaArquivo must run last. The result is a new
 * DTO holding the joined lines and a file name.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Constants.VO;
using DataAccess.Context;
using DataTransfer.DTO;
using Domain.Compras;
using Domain.ContabilidadeGerencial;
using Domain.Vendas;

namespace BusinessObjects.service
{
    /// <summary>
    /// Gera o arquivo da EFD ICMS/IPI (registros separados por "|") de um mês da empresa, com os
    /// documentos fiscais gravados: bloco 0 (empresa e participantes), bloco C (notas de fornecedores dos
    /// modelos 01, 1B, 04, 55 e 65 pela data de entrada; NF-e emitidas autorizadas ou canceladas, pela data
    /// de emissão, com o resumo por CST, CFOP e alíquota), bloco E (apuração do ICMS: créditos das entradas,
    /// débitos das saídas) e bloco 9;
    /// os demais blocos vão abertos e fechados sem dados.
    /// </summary>
    public class ExportacaoEFDService
    {
        /// <summary>
        /// Purchase notes of any other model are left out of block C, out of 0150 and out of the
        /// credits in E110.
        /// </summary>
        private static readonly string[] ModelosDoBlocoC = { "01", "1B", "04", "55", "65" };
        /// <summary>
        /// Used only by Valor, so amounts carry a comma as the decimal separator.
        /// </summary>
        private static readonly CultureInfo Brasil = new CultureInfo("pt-BR");

        /// <summary>
        /// Every register line in write order. Nothing clears it, so one instance serves a single
        /// export.
        /// </summary>
        private readonly List<string> linhas = new List<string>();

        public ExportacaoEFDDTO Exporta(ExportacaoEFDDTO dto)
        {
            var repositorio = new Repositorio();
            var empresa = repositorio.Empresas.ConsultaEmpresa(dto.IdEmpresa);
            if (empresa == null)
                throw new InvalidOperationException("Empresa não encontrada!");
            // Rejects an end before the start and any range whose two ends differ in year or
            // month.
            if (dto.DataFinal < dto.DataInicial || dto.DataInicial.Year != dto.DataFinal.Year || dto.DataInicial.Month != dto.DataFinal.Month)
                throw new InvalidOperationException("O período da EFD deve estar dentro de um mês!");
            // The first active state registration of the company supplies the registration number
            // and the address used in 0000 and 0005.
            var inscricao = repositorio.InscricoesEstaduais.ListaInscricoes().FirstOrDefault(i => i.IdEmpresa == empresa.Id && i.Ativa);
            if (inscricao == null)
                throw new InvalidOperationException("A empresa não tem inscrição estadual ativa!");

            var entradas = repositorio.NotasFiscaisDeCompra.ListaNotasDoPeriodo(empresa.Id, dto.DataInicial, dto.DataFinal)
                .Where(n => ModelosDoBlocoC.Contains(n.CodigoDocumentoFiscalIcms))
                .OrderBy(n => n.DataDeEntrada).ThenBy(n => n.NumeroNotaFiscal).ToList();
            // Emitted NF-e are filtered in memory and compared by day, so a time on DataFinal does
            // not cut off that day's notes.
            var emitidas = repositorio.NotasFiscaisDeSaida.ListaNotas()
                .Where(n => n.IdEmpresa == empresa.Id && (n.SituacaoNFe == "Autorizada" || n.SituacaoNFe == "Cancelada"))
                .Where(n => n.DataDeEmissao.Date >= dto.DataInicial.Date && n.DataDeEmissao.Date <= dto.DataFinal.Date)
                .OrderBy(n => n.DataDeEmissao).ThenBy(n => n.NumeroNotaFiscal).ToList();
            // Only authorized notes feed 0150 and the ICMS totals; cancelled ones still get a bare
            // C100.
            var autorizadas = emitidas.Where(n => n.SituacaoNFe == "Autorizada").ToList();
            // Each supplier of a purchase note and each client of an authorized NF-e appears once,
            // sorted by id. Ids the repository cannot resolve are dropped. The id is also the
            // participant code written in C100.
            var participantes = entradas.Select(n => n.IdFornecedor).Concat(autorizadas.Select(n => n.IdCliente)).Distinct()
                .Select(id => repositorio.ClientesFornecedores.Consulta(id)).Where(p => p != null).OrderBy(p => p.Id).ToList();
            // A period already exported for this company is written as a rectifying file ("1") in
            // 0000.
            var isRetificadora = repositorio.ExportacoesEFD.IsExportado(empresa.Id, dto.DataInicial);
            // An empty address keeps the address fields of 0000 and 0005 empty instead of failing
            // when the registration has none.
            var endereco = inscricao.Endereco ?? new EnderecoBO();

            // The second field is the year minus 2006 in three digits, so 2024 gives 018. The CNPJ
            // field is filled for a legal entity and the CPF field otherwise, both reduced to
            // digits.
            Registro("0000", (dto.DataInicial.Year - 2006).ToString("000"), isRetificadora ? "1" : "0", Data(dto.DataInicial), Data(dto.DataFinal),
                empresa.RazaoSocial, empresa.IsJuridica ? Digitos(empresa.CnpjCpf) : "", empresa.IsJuridica ? "" : Digitos(empresa.CnpjCpf),
                endereco.Municipio?.Estado?.Sigla, Digitos(inscricao.Numero), endereco.Municipio?.CodigoIBGE, "", "", "A", "1");
            Registro("0001", "0");
            Registro("0005", empresa.Nome, Digitos(endereco.Cep), endereco.Logradouro, endereco.Numero, endereco.Complemento, endereco.Bairro, Digitos(empresa.Telefone), "", "");
            foreach (var participante in participantes)
                Registro("0150", participante.Id.ToString(), participante.Nome, participante.IsEstrangeiro ? participante.Pais?.CodigoRFB : "01058",
                    participante.Juridica ? Digitos(participante.Cnpj) : "", participante.Juridica ? "" : Digitos(participante.Cpf),
                    Digitos(participante.InscricaoEstadual), participante.Municipio?.CodigoIBGE, "", participante.Logradouro, participante.Numero,
                    participante.Complemento, participante.Bairro);
            FechaBloco("0");

            // Blocks are written in the order 0, B, C, D, E, G, H, K, 1, 9. B, D, G, H, K and 1
            // carry only their opening and closing registers.
            BlocoSemDados("B");
            // "0" when any purchase or emitted note exists, cancelled ones included; "1" when the
            // block has no data.
            Registro("C001", entradas.Any() || emitidas.Any() ? "0" : "1");
            // Purchase notes come first, then emitted NF-e; overload resolution picks the C100
            // writer by note type.
            foreach (var nota in entradas)
                RegistroC100(nota);
            foreach (var nota in emitidas)
                RegistroC100(nota);
            FechaBloco("C");
            BlocoSemDados("D");

            // Credits sum the ICMS of purchase note items that have ICMS, plus the item ICMS of
            // authorized NF-e flagged as entries. Debits sum the item ICMS of authorized NF-e
            // flagged as exits.
            var creditos = entradas.SelectMany(n => n.Itens).Sum(i => i.Icms?.ValorDoTributo ?? 0)
                + autorizadas.Where(n => n.IsEntrada).SelectMany(n => n.Itens).Sum(i => i.ValorIcms);
            var debitos = autorizadas.Where(n => n.IsSaida).SelectMany(n => n.Itens).Sum(i => i.ValorIcms);
            Registro("E001", "0");
            Registro("E100", Data(dto.DataInicial), Data(dto.DataFinal));
            // Field 1 is debits and field 5 is credits. Fields 10 and 12 hold the excess of debits
            // over credits, field 13 the excess of credits over debits, and the rest are zero.
            // Debits 1000,00 and credits 1200,00 give 0,00, 0,00 and 200,00.
            Registro("E110", Valor(debitos), Valor(0), Valor(0), Valor(0), Valor(creditos), Valor(0), Valor(0), Valor(0), Valor(0),
                Valor(Math.Max(debitos - creditos, 0)), Valor(0), Valor(Math.Max(debitos - creditos, 0)), Valor(Math.Max(creditos - debitos, 0)), Valor(0));
            FechaBloco("E");
            foreach (var bloco in new[] { "G", "H", "K", "1" })
                BlocoSemDados(bloco);
            FechaArquivo();

            // Dates are returned without time. The content joins lines with CR LF and also ends
            // with one. The name uses the document digits and the start's year and month.
            return new ExportacaoEFDDTO
            {
                IdEmpresa = empresa.Id,
                DataInicial = dto.DataInicial.Date,
                DataFinal = dto.DataFinal.Date,
                DataDeGeracao = DateTime.Now,
                NomeDoArquivo = string.Format("EFD_ICMS_IPI_{0}_{1:yyyyMM}.txt", Digitos(empresa.CnpjCpf), dto.DataInicial),
                Conteudo = string.Join("\r\n", linhas) + "\r\n"
            };
        }

        /// <summary>Nota de entrada emitida pelo fornecedor, com os totais somados dos itens.</summary>
        private void RegistroC100(NotaFiscalDeCompraBO nota)
        {
            // Soma sums one value over all items. Tributo counts an item without that tax as zero
            // and returns the base instead of the tax when isBase is set.
            decimal Soma(Func<NotaFiscalDeCompraBO.Item, decimal> valor) => nota.Itens.Sum(valor);
            decimal Tributo(Func<NotaFiscalDeCompraBO.Item, NotaFiscalDeCompraBO.Tributo> tributo, bool isBase = false) =>
                nota.Itens.Sum(i => tributo(i) == null ? 0 : isBase ? tributo(i).ValorBaseDeCalculo : tributo(i).ValorDoTributo);
            var frete = Soma(i => i.ValorFrete);
            // Operation and issuer flags are fixed, and the situation is "00". Payment is "1" when
            // the due date is after the emission day. The freight field is "0" when items carry
            // freight, otherwise "9".
            Registro("C100", "0", "1", nota.IdFornecedor.ToString(), nota.CodigoDocumentoFiscalIcms, "00", nota.SerieNotaFiscal,
                nota.NumeroNotaFiscal.ToString(), nota.ChaveDeAcesso, Data(nota.DataDeEmissao), Data(nota.DataDeEntrada), Valor(nota.ValorLiquido),
                nota.DataDeVencimento > nota.DataDeEmissao.Date ? "1" : "0", Valor(nota.ValorDoDesconto), Valor(0), Valor(nota.ValorTotalDosProdutos),
                frete > 0 ? "0" : "9", Valor(frete), Valor(Soma(i => i.ValorSeguro)), Valor(Soma(i => i.ValorOutrasDespesas)),
                Valor(Tributo(i => i.Icms, true)), Valor(Tributo(i => i.Icms)), Valor(Tributo(i => i.IcmsSt, true)), Valor(Tributo(i => i.IcmsSt)),
                Valor(Tributo(i => i.Ipi)), Valor(Tributo(i => i.Pis)), Valor(Tributo(i => i.Cofins)), Valor(Tributo(i => i.PisSt)), Valor(Tributo(i => i.CofinsSt)));
        }

        /// <summary>NF-e emitida pela empresa; a cancelada leva só a identificação, a autorizada os totais e o C190.</summary>
        private void RegistroC100(NotaFiscalDeSaidaBO nota)
        {
            // The operation flag follows the note: "1" for an exit, "0" for an entry issued by the
            // company itself.
            var operacao = nota.IsSaida ? "1" : "0";
            // A cancelled note keeps only the flags, model, situation "02", series, number and
            // access key. The participant and all later fields stay empty, and no C190 follows.
            if (nota.SituacaoNFe == "Cancelada")
            {
                Registro("C100", operacao, "0", "", "55", "02", nota.SerieNotaFiscal, nota.NumeroNotaFiscal.ToString(), nota.ChaveDeAcesso,
                    "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "");
                return;
            }
            decimal Soma(Func<NotaFiscalDeSaidaBO.Item, decimal> valor) => nota.Itens.Sum(valor);
            // A missing freight mode falls back to the code of SemOcorrenciaDeTransporte. Payment
            // is "1" when any duplicate falls due after the emission day.
            Registro("C100", operacao, "0", nota.IdCliente.ToString(), "55", "00", nota.SerieNotaFiscal, nota.NumeroNotaFiscal.ToString(),
                nota.ChaveDeAcesso, Data(nota.DataDeEmissao), Data(nota.DataDeSaida), Valor(nota.ValorLiquido),
                nota.Duplicatas.Any(d => d.DataVencimento.Date > nota.DataDeEmissao.Date) ? "1" : "0", Valor(Soma(i => i.ValorDesconto)), Valor(0),
                Valor(Soma(i => i.ValorTotal)), (nota.ModalidadeFrete ?? ModalidadeFreteVO.SemOcorrenciaDeTransporte.Codigo).ToString(), Valor(Soma(i => i.ValorFrete)), Valor(Soma(i => i.ValorSeguro)),
                Valor(Soma(i => i.ValorOutrasDespesas)), Valor(Soma(i => i.ValorBcIcms)), Valor(Soma(i => i.ValorIcms)), Valor(Soma(i => i.ValorBcIcmsSt)),
                Valor(Soma(i => i.ValorIcmsSt)), Valor(Soma(i => i.ValorIpi)), Valor(Soma(i => i.ValorPis)), Valor(Soma(i => i.ValorCofins)),
                Valor(Soma(i => i.ValorPisSt)), Valor(Soma(i => i.ValorCofinsSt)));
            // Writes one C190 per distinct tax code, output CFOP and ICMS rate, with Csosn
            // standing in when CstIcms is null. Two items with the same code, CFOP and rate 18
            // share one line whose amounts are their sums.
            foreach (var grupo in nota.Itens.GroupBy(i => new { Cst = i.CstIcms ?? i.Csosn, i.CfopSaida, i.AliquotaIcms }))
                Registro("C190", grupo.Key.Cst, grupo.Key.CfopSaida?.ToString(), Valor(grupo.Key.AliquotaIcms), Valor(grupo.Sum(i => i.ValorLiquido)),
                    Valor(grupo.Sum(i => i.ValorBcIcms)), Valor(grupo.Sum(i => i.ValorIcms)), Valor(grupo.Sum(i => i.ValorBcIcmsSt)),
                    Valor(grupo.Sum(i => i.ValorIcmsSt)), Valor(0), Valor(grupo.Sum(i => i.ValorIpi)), "");
        }

        private void Registro(string registro, params string[] campos)
        {
            // Each line is |code|field|...|. A null field becomes empty, and a bar inside a field
            // becomes a space before trimming, so no field can split the line.
            linhas.Add("|" + registro + "|" + string.Join("|", campos.Select(c => (c ?? "").Replace("|", " ").Trim())) + "|");
        }

        private void BlocoSemDados(string bloco)
        {
            // Block B gives |B001|1| and then |B990|2|.
            Registro(bloco + "001", "1");
            FechaBloco(bloco);
        }

        /// <summary>O registro X990 com a quantidade de linhas do bloco, ele incluído.</summary>
        private void FechaBloco(string bloco)
        {
            // Counts lines that start with a bar and the block letter, then adds one for this
            // line. Block 0 with a single 0150 holds 0000, 0001, 0005, 0150 and 0990, giving 5.
            Registro(bloco + "990", (linhas.Count(l => l.StartsWith("|" + bloco)) + 1).ToString());
        }

        /// <summary>Bloco 9: quantidade de linhas por registro, do bloco 9 e do arquivo.</summary>
        private void FechaArquivo()
        {
            Registro("9001", "0");
            // The register code is the text between the first two bars. Grouping runs after 9001
            // is added, so 9001 is counted too.
            var contagens = linhas.GroupBy(l => l.Split('|')[1]).Select(g => new { Registro = g.Key, Quantidade = g.Count() }).ToList();
            // One 9900 per code counted above, plus the three 9900 lines for 9900, 9990 and 9999,
            // which do not exist yet.
            var registrosDoBloco9 = contagens.Count + 3;
            foreach (var contagem in contagens)
                Registro("9900", contagem.Registro, contagem.Quantidade.ToString());
            Registro("9900", "9900", registrosDoBloco9.ToString());
            Registro("9900", "9990", "1");
            Registro("9900", "9999", "1");
            // Counts the block 9 lines written so far, plus this line and 9999.
            Registro("9990", (linhas.Count(l => l.StartsWith("|9")) + 2).ToString());
            // Total lines in the file, this one included.
            Registro("9999", (linhas.Count + 1).ToString());
        }

        private static string Data(DateTime data)
        {
            // Day, month and four-digit year with no separators; the time part is dropped.
            return data.ToString("ddMMyyyy");
        }

        private static string Valor(decimal valor)
        {
            // Two decimals with a comma and no digit grouping, so 1234.5 becomes 1234,50.
            return valor.ToString("0.00", Brasil);
        }

        private static string Digitos(string texto)
        {
            // Keeps only digits, so dots, slashes and dashes in documents, postal codes and phones
            // are removed; null gives an empty string.
            return new string((texto ?? "").Where(char.IsDigit).ToArray());
        }
    }
}
