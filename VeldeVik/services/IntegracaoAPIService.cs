/*
 * Exposes integration endpoints that read from or write to a database chosen by an authentication
 * token. Every public method except ListaOrigensDeIntegracao follows the same steps: ValidaToken
 * gives a database name, WorkingUnit.InitWithoutSession opens work on it, a reader or service
 * runs, and WorkingUnit.FinalizeWork closes the work in a finally block. Results come back in
 * three shapes. ApiResponseDTO methods return success or failure in the body. Typed-list methods
 * signal failure with WebFaultException HTTP statuses. Stream methods build semicolon-separated
 * CSV. The two save methods wrap their work in a transaction, resolve a user and session,
 * validate, save, write a TransacaoRealizada audit entry and commit, rolling back on any
 * exception.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using DataAccess.Context;
using DataAccess.DBView;
using DataAccess.Reader;
using DataTransfer.DTO;
using Domain.Administracao;
using Domain.Compras;
using Domain.dto;
using Domain.Gerenciais;
using VeldeVik.localServices;
using Infra.TypeExtension;
using Newtonsoft.Json;
using System.ServiceModel.Web;
using System.Web;
using BusinessObjects.service;
using Domain;

// ReSharper disable once CheckNamespace
namespace VeldeVik.services
{
	public class IntegracaoAPIService : IIntegracaoAPIService
	{
		/// <summary>
		/// Fills 16 bytes from a cryptographic RNG and Base64-encodes them, which gives a
		/// 24-character string (22 significant characters plus "==" padding). Its only caller uses
		/// it as the password of the automatically created integration user.
		/// </summary>
		private static string GeraSenhaAleatoria()
		{
			var bytes = new byte[16];
			using (var rng = new RNGCryptoServiceProvider())
				rng.GetBytes(bytes);
			return Convert.ToBase64String(bytes);
		}
		/// <summary>
		/// Lista as origens de integração.
		/// </summary>
		public ApiResponseDTO ListaOrigensDeIntegracao(string sessionId)
		{
			// Runs before the try, so a failure here reaches the caller as an exception rather
			// than an ApiResponseDTO, and the finally block with FinalizeWork is not entered. This
			// is the only endpoint keyed by a session id instead of a token.
			SessionController.ValidateSession(sessionId);

			try
			{
				// Init takes the session id, so this unit of work is tied to an existing user
				// session, unlike the token-based endpoints that use InitWithoutSession.
				WorkingUnit.Init(sessionId);

				var origens = new OrigemDeIntegracaoReader().ListaOrigens();

				// The list is serialized to a JSON string and placed in Dados, so the client must
				// parse Dados a second time to get the objects.
				return new ApiResponseDTO { IsSucesso = true, Dados = JsonConvert.SerializeObject(origens) };
			}
			catch (Exception e)
			{
				// Errors are reported in-band: IsSucesso is false and Mensagem holds the exception
				// text. No HTTP error status is set.
				return new ApiResponseDTO { IsSucesso = false, Mensagem = e.Message };
			}
			finally
			{
				WorkingUnit.FinalizeWork();
			}
		}

		/// <summary>
		/// Lista os perfis de usuários do SelleZa.
		/// </summary>
		/// <param name="token">Token para autenticar o uso dos serviços</param>
		/// <returns>Lista dos perfis de usuários em objetos do tipo PerfilDTO, representados em notação JSON.</returns>
		public ApiResponseDTO ListaPerfisDeUsuarios(string token)
		{
			try
			{
				// The string returned by ValidaToken is the database name used by every later
				// step. Because this call is inside the try, any exception it raises becomes a
				// failed ApiResponseDTO.
				string nomeDoBancoDeDados = new ValidadorDeTokenDeAutenticacao().ValidaToken(token);
				// The unit of work opened here has no user session. The finally block closes it on
				// both the success path and the error path.
				WorkingUnit.InitWithoutSession(nomeDoBancoDeDados);

				var perfis = new PerfilReader().ListaPerfis();

				return new ApiResponseDTO { IsSucesso = true, Dados = JsonConvert.SerializeObject(perfis) };
			}
			catch (Exception e)
			{
				return new ApiResponseDTO { IsSucesso = false, Mensagem = e.Message };
			}
			finally
			{
				WorkingUnit.FinalizeWork();
			}
		}

		/// <summary>
		/// Same token, JSON-in-DTO pattern as ListaPerfisDeUsuarios, applied to the expense list
		/// from BIDespesaReader.
		/// </summary>
		public ApiResponseDTO ListaDespesas(string token)
		{
			try
			{
				string nomeDoBancoDeDados = new ValidadorDeTokenDeAutenticacao().ValidaToken(token);
				WorkingUnit.InitWithoutSession(nomeDoBancoDeDados);

				var despesas = new BIDespesaReader().ListaDespesas();

				return new ApiResponseDTO { IsSucesso = true, Dados = JsonConvert.SerializeObject(despesas) };
			}
			catch (Exception e)
			{
				return new ApiResponseDTO { IsSucesso = false, Mensagem = e.Message };
			}
			finally
			{
				WorkingUnit.FinalizeWork();
			}
		}

		/// <summary>
		/// Returns the same crop balance data as ListaBalancosDeLavouras, but as JSON inside an
		/// ApiResponseDTO instead of a CSV stream.
		/// </summary>
		public ApiResponseDTO ListaBalancosDeLavourasJson(string token)
		{
			try
			{
				string nomeDoBancoDeDados = new ValidadorDeTokenDeAutenticacao().ValidaToken(token);
				WorkingUnit.InitWithoutSession(nomeDoBancoDeDados);

				var balancos = new BalancoDeLavouraReader().ListaBalancos();

				return new ApiResponseDTO { IsSucesso = true, Dados = JsonConvert.SerializeObject(balancos) };
			}
			catch (Exception e)
			{
				return new ApiResponseDTO { IsSucesso = false, Mensagem = e.Message };
			}
			finally
			{
				WorkingUnit.FinalizeWork();
			}
		}

		/// <summary>
		/// The list is returned directly and serialized by the web layer. Any failure is turned
		/// into an HTTP 500 whose body is the exception message.
		/// </summary>
		public List<ContaAPagarIntegracaoDTO> ListaContasAPagar(string token)
		{
			try
			{
				string nomeDoBancoDeDados = new ValidadorDeTokenDeAutenticacao().ValidaToken(token);
				WorkingUnit.InitWithoutSession(nomeDoBancoDeDados);

				// WebOperationContext.Current is only available inside a WCF web operation, so
				// this line ties the method to being called as a service endpoint.
				WebOperationContext.Current.OutgoingResponse.ContentType = "application/json; charset=utf-8";

				return new ContasAPagarIntegracaoReader().ListaContasAPagar();
			}
			catch (Exception e)
			{
				// Wrapping every exception here means callers see one status code, 500, for token,
				// database and reader failures alike.
				throw new WebFaultException<string>(e.Message, HttpStatusCode.InternalServerError);
			}
			finally
			{
				WorkingUnit.FinalizeWork();
			}
		}

		/// <summary>
		/// Same typed-list and HTTP-fault pattern as ListaContasAPagar, for fixed-asset items.
		/// </summary>
		public List<ItemDeImobilizadoIntegracaoDTO> ListaItensDoImobilizado(string token)
		{
			try
			{
				string nomeDoBancoDeDados = new ValidadorDeTokenDeAutenticacao().ValidaToken(token);
				WorkingUnit.InitWithoutSession(nomeDoBancoDeDados);

				WebOperationContext.Current.OutgoingResponse.ContentType = "application/json; charset=utf-8";

				return new ItemDeImobilizadoIntegracaoReader().ListaItens();
			}
			catch (Exception e)
			{
				throw new WebFaultException<string>(e.Message, HttpStatusCode.InternalServerError);
			}
			finally
			{
				WorkingUnit.FinalizeWork();
			}
		}

		/// <summary>
		/// Both dates arrive as text in yyyyMMdd form. They are parsed after the token check, so a
		/// bad token yields 500 even when the dates are also bad.
		/// </summary>
		public List<AbastecimentoDeCombustivelIntegracaoDTO> ListaAbastecimentosDeCombustivel(string token, string dataInicial, string dataFinal)
		{
			try
			{
				var nomeDoBancoDeDados = new ValidadorDeTokenDeAutenticacao().ValidaToken(token);
				WorkingUnit.InitWithoutSession(nomeDoBancoDeDados);

				WebOperationContext.Current.OutgoingResponse.ContentType = "application/json; charset=utf-8";

				var dataInicialConvertida = dataInicial.ToDateTime("yyyyMMdd");
				var dataFinalConvertida = dataFinal.ToDateTime("yyyyMMdd");

				// A null from either conversion counts as unparseable input and is answered with
				// 400 instead of 500.
				if (dataInicialConvertida == null || dataFinalConvertida == null)
					throw new WebFaultException<string>("Datas inválidas.", HttpStatusCode.BadRequest);

				return new AbastecimentoDeCombustivelIntegracaoReader().ListaAbastecimentos(dataInicialConvertida.Value, dataFinalConvertida.Value);
			}
			catch (WebFaultException<string>)
			{
				throw;
			}
			catch (Exception e)
			{
				throw new WebFaultException<string>(e.Message, HttpStatusCode.InternalServerError);
			}
			finally
			{
				WorkingUnit.FinalizeWork();
			}
		}

		/// <summary>
		/// Parts stock listing, using the same typed-list and fault pattern.
		/// </summary>
		public List<EstoqueDePecaIntegracaoDTO> ListaEstoquesDePecas(string token)
		{
			try
			{
				string nomeDoBancoDeDados = new ValidadorDeTokenDeAutenticacao().ValidaToken(token);
				WorkingUnit.InitWithoutSession(nomeDoBancoDeDados);

				WebOperationContext.Current.OutgoingResponse.ContentType = "application/json; charset=utf-8";

				return new EstoqueDePecaIntegracaoReader().ListaEstoquesDePecas();
			}
			catch (Exception e)
			{
				throw new WebFaultException<string>(e.Message, HttpStatusCode.InternalServerError);
			}
			finally
			{
				WorkingUnit.FinalizeWork();
			}
		}

		/// <summary>
		/// Mirrors ListaAbastecimentosDeCombustivel: yyyyMMdd dates, 400 on unparseable input, 500
		/// on any other failure.
		/// </summary>
		public List<ManutencaoDeImobilizadoIntegracaoDTO> ListaManutencoesDoImobilizado(string token, string dataInicial, string dataFinal)
		{
			try
			{
				var nomeDoBancoDeDados = new ValidadorDeTokenDeAutenticacao().ValidaToken(token);
				WorkingUnit.InitWithoutSession(nomeDoBancoDeDados);

				WebOperationContext.Current.OutgoingResponse.ContentType = "application/json; charset=utf-8";

				var dataInicialConvertida = dataInicial.ToDateTime("yyyyMMdd");
				var dataFinalConvertida = dataFinal.ToDateTime("yyyyMMdd");

				if (dataInicialConvertida == null || dataFinalConvertida == null)
					throw new WebFaultException<string>("Datas inválidas.", HttpStatusCode.BadRequest);

				return new ManutencaoDeImobilizadoIntegracaoReader().ListaManutencoes(dataInicialConvertida.Value, dataFinalConvertida.Value);
			}
			catch (WebFaultException<string>)
			{
				throw;
			}
			catch (Exception e)
			{
				throw new WebFaultException<string>(e.Message, HttpStatusCode.InternalServerError);
			}
			finally
			{
				WorkingUnit.FinalizeWork();
			}
		}

		/// <summary>
		/// Company listing, using the same typed-list and fault pattern.
		/// </summary>
		public List<EmpresaIntegracaoDTO> ListaEmpresas(string token)
		{
			try
			{
				string nomeDoBancoDeDados = new ValidadorDeTokenDeAutenticacao().ValidaToken(token);
				WorkingUnit.InitWithoutSession(nomeDoBancoDeDados);

				WebOperationContext.Current.OutgoingResponse.ContentType = "application/json; charset=utf-8";

				return new EmpresaIntegracaoReader().ListaEmpresas();
			}
			catch (Exception e)
			{
				throw new WebFaultException<string>(e.Message, HttpStatusCode.InternalServerError);
			}
			finally
			{
				WorkingUnit.FinalizeWork();
			}
		}

		/// <summary>
		/// Returns the suppliers that FornecedorIntegracaoReader reports as active. Filtering
		/// happens in the reader, not here.
		/// </summary>
		public List<FornecedorIntegracaoDTO> ListaFornecedoresAtivos(string token)
		{
			try
			{
				string nomeDoBancoDeDados = new ValidadorDeTokenDeAutenticacao().ValidaToken(token);
				WorkingUnit.InitWithoutSession(nomeDoBancoDeDados);

				WebOperationContext.Current.OutgoingResponse.ContentType = "application/json; charset=utf-8";

				return new FornecedorIntegracaoReader().ListaFornecedoresAtivos();
			}
			catch (Exception e)
			{
				throw new WebFaultException<string>(e.Message, HttpStatusCode.InternalServerError);
			}
			finally
			{
				WorkingUnit.FinalizeWork();
			}
		}

		/// <summary>
		/// Active stock items, using the same typed-list and fault pattern.
		/// </summary>
		public List<ItemDeEstoqueIntegracaoDTO> ListaItensDeEstoqueAtivos(string token)
		{
			try
			{
				string nomeDoBancoDeDados = new ValidadorDeTokenDeAutenticacao().ValidaToken(token);
				WorkingUnit.InitWithoutSession(nomeDoBancoDeDados);

				WebOperationContext.Current.OutgoingResponse.ContentType = "application/json; charset=utf-8";

				return new ItemDeEstoqueIntegracaoReader().ListaItensDeEstoqueAtivos();
			}
			catch (Exception e)
			{
				throw new WebFaultException<string>(e.Message, HttpStatusCode.InternalServerError);
			}
			finally
			{
				WorkingUnit.FinalizeWork();
			}
		}

		/// <summary>
		/// Active units of measure, using the same typed-list and fault pattern.
		/// </summary>
		public List<UnidadeDeMedidaIntegracaoDTO> ListaUnidadesDeMedidaAtivas(string token)
		{
			try
			{
				string nomeDoBancoDeDados = new ValidadorDeTokenDeAutenticacao().ValidaToken(token);
				WorkingUnit.InitWithoutSession(nomeDoBancoDeDados);

				WebOperationContext.Current.OutgoingResponse.ContentType = "application/json; charset=utf-8";

				return new UnidadeDeMedidaIntegracaoReader().ListaUnidadesDeMedidaAtivas();
			}
			catch (Exception e)
			{
				throw new WebFaultException<string>(e.Message, HttpStatusCode.InternalServerError);
			}
			finally
			{
				WorkingUnit.FinalizeWork();
			}
		}

		/// <summary>
		/// Crop listing, using the same typed-list and fault pattern.
		/// </summary>
		public List<CulturaIntegracaoDTO> ListaCulturas(string token)
		{
			try
			{
				string nomeDoBancoDeDados = new ValidadorDeTokenDeAutenticacao().ValidaToken(token);
				WorkingUnit.InitWithoutSession(nomeDoBancoDeDados);

				WebOperationContext.Current.OutgoingResponse.ContentType = "application/json; charset=utf-8";

				return new CulturaIntegracaoReader().ListaCulturas();
			}
			catch (Exception e)
			{
				throw new WebFaultException<string>(e.Message, HttpStatusCode.InternalServerError);
			}
			finally
			{
				WorkingUnit.FinalizeWork();
			}
		}

		/// <summary>
		/// Active investment centres, using the same typed-list and fault pattern.
		/// </summary>
		public List<CentroDeInvestimentoIntegracaoDTO> ListaCentrosDeInvestimentosAtivos(string token)
		{
			try
			{
				string nomeDoBancoDeDados = new ValidadorDeTokenDeAutenticacao().ValidaToken(token);
				WorkingUnit.InitWithoutSession(nomeDoBancoDeDados);

				WebOperationContext.Current.OutgoingResponse.ContentType = "application/json; charset=utf-8";

				return new CentroDeInvestimentoIntegracaoReader().ListaCentrosDeInvestimentoAtivos();
			}
			catch (Exception e)
			{
				throw new WebFaultException<string>(e.Message, HttpStatusCode.InternalServerError);
			}
			finally
			{
				WorkingUnit.FinalizeWork();
			}
		}

		/// <summary>
		/// Active state registrations, using the same typed-list and fault pattern.
		/// </summary>
		public List<InscricaoEstadualIntegracaoDTO> ListaInscricoesEstaduaisAtivas(string token)
		{
			try
			{
				string nomeDoBancoDeDados = new ValidadorDeTokenDeAutenticacao().ValidaToken(token);
				WorkingUnit.InitWithoutSession(nomeDoBancoDeDados);

				WebOperationContext.Current.OutgoingResponse.ContentType = "application/json; charset=utf-8";

				return new InscricaoEstadualIntegracaoReader().ListaInscricoesEstaduaisAtivas();
			}
			catch (Exception e)
			{
				throw new WebFaultException<string>(e.Message, HttpStatusCode.InternalServerError);
			}
			finally
			{
				WorkingUnit.FinalizeWork();
			}
		}

		/// <summary>
		/// Reads a supplier invoice as raw JSON from the request body, so the body is deserialized
		/// here rather than bound by the web layer. Returns the saved note's identifier as JSON in
		/// Dados.
		/// </summary>
		public ApiResponseDTO SalvaNotaFiscalDeEntrada(string token, Stream inputStream)
		{
			try
			{
				var nomeDoBancoDeDados = new ValidadorDeTokenDeAutenticacao().ValidaToken(token);
				WorkingUnit.InitWithoutSession(nomeDoBancoDeDados);
				// The transaction starts before any write. From here every exit either commits
				// (success) or rolls back (validation errors, or any exception).
				WorkingUnit.StartTransaction();

				var repositorio = new Repositorio();
				// The service shares this repository with the user lookup and creation below, so
				// all writes go through the same context and transaction.
				var svc = new NotaFiscalDeEntradaIntegracaoService(repositorio);

				//Ler o json no body
				var json = new StreamReader(inputStream).ReadToEnd();
				// Malformed JSON throws here and is turned into a failed ApiResponseDTO by the
				// catch, after a rollback.
				var request = JsonConvert.DeserializeObject<NotaFiscalDeEntradaIntegracaoRequestDTO>(json);

				// All invoices saved through this endpoint are attributed to one fixed user named
				// INTEGRAÇÃO. The user is created on the first call that finds it missing.
				var usuario = repositorio.Usuarios.Consulta("INTEGRAÇÃO");

				if (usuario == null)
				{
					// The new user gets whichever profile ListaPerfis returns first, so its
					// permissions depend on that method's ordering.
					var perfil = repositorio.Perfis.ListaPerfis().FirstOrDefault();

					usuario = new UsuarioBO
					{
						Nome = "INTEGRAÇÃO",
						Senha = GeraSenhaAleatoria(),
						IdPerfil = perfil.Id
					};

					repositorio.Usuarios.SalvaUsuario(usuario);
					// The new user is written inside the open transaction before GetSession uses
					// usuario.Id. A later rollback in this request therefore discards the user
					// too.
					repositorio.SubmitChanges();
				}

				// Binds the user object to this request's repository before it is handed to
				// CreateSession and SalvaNota.
				usuario.Repositorio = repositorio;

				// Reuses an existing session for this database and user id. Only if none exists is
				// a session created, with credentials that carry no client IP or computer names.
				var session = SessionController.GetSession(nomeDoBancoDeDados, usuario.Id);

				if (session == null)
				{
					var credenciaisUsuario = new CredenciaisDeUsuario
					{
						EnderecoIpDoComputadorCliente = null,
						NomeDoBancoDeDados = nomeDoBancoDeDados,
						NomeDoComputadorCliente = null,
						NomeDoUsuario = usuario.Nome,
						NomeDoUsuarioNoWindows = null,
						SenhaDoUsuario = usuario.Senha,
					};

					session = SessionController.CreateSession(nomeDoBancoDeDados, usuario, credenciaisUsuario);
				}

				// Validation runs after the user and session are in place but before anything
				// about the note is saved. Errors are joined with CRLF into one message.
				var erros = svc.ValidaNota(request);

				if (erros.Any())
				{
					WorkingUnit.RollbackTransaction();

					return new ApiResponseDTO
					{
						IsSucesso = false,
						Mensagem = erros.ToSeparatedString("\r\n")
					};
				}

				// The returned object exposes Id, which is used for the audit entry, and is
				// serialized whole into the response.
				var id = svc.SalvaNota(request, usuario);

				// An IdNota of 0 means the request creates a note, so the audit entry records
				// INCLUSÃO. Any other value records ALTERAÇÃO.
				var operacao = request.IdNota == 0 ? "INCLUSÃO" : "ALTERAÇÃO";

				new TransacaoRealizadaService().Salva(session.SessionId, "NOTAS FISCAIS DE FORNECEDORES", operacao, id.Id);

				// The commit comes after the audit write, so the note and its audit record are
				// persisted together or not at all.
				WorkingUnit.CommitTransaction();

				return new ApiResponseDTO
				{
					IsSucesso = true,
					Dados = JsonConvert.SerializeObject(id)
				};
			}
			catch (Exception e)
			{
				// Every exception lands here, from token validation through the audit write.
				// RollbackTransaction is therefore called even when the failure happened before
				// StartTransaction.
				WorkingUnit.RollbackTransaction();
				return new ApiResponseDTO { IsSucesso = false, Mensagem = e.Message };
			}
			finally
			{
				WorkingUnit.FinalizeWork();
			}
		}

		/// <summary>
		/// Unlike the invoice endpoint, this one authenticates a real user with the name and
		/// password sent in the request, and records the caller's IP and computer name in the
		/// credentials.
		/// </summary>
		public OrdemDeCompraIntegracaoResponseDTO SalvaOrdemDeCompra(string token, OrdemDeCompraIntegracaoRequestDTO ordemDTO)
		{
			try
			{
				var nomeDoBancoDeDados = new ValidadorDeTokenDeAutenticacao().ValidaToken(token);
				WorkingUnit.InitWithoutSession(nomeDoBancoDeDados);
				WorkingUnit.StartTransaction();

				var repositorio = new Repositorio();
				var validator = new OrdemDeCompraIntegracaoValidator(repositorio);

				// If ordemDTO.Usuario is missing, the null-conditional accesses leave the name,
				// password and computer name null. That null name and password go straight into
				// ConsultaUsuario.
				var credenciais = new CredenciaisDeUsuario
				{
					EnderecoIpDoComputadorCliente = HttpHelper.ObtemIpDoCliente(HttpContext.Current?.Request),
					NomeDoBancoDeDados = nomeDoBancoDeDados,
					NomeDoComputadorCliente = ordemDTO.Usuario?.NomeDoComputador,
					NomeDoUsuario = ordemDTO.Usuario?.Nome,
					SenhaDoUsuario = ordemDTO.Usuario?.Senha
				};

				var usuario = repositorio.Usuarios.ConsultaUsuario(credenciais.NomeDoUsuario, credenciais.SenhaDoUsuario);

				// Both a null result and a user with Id 0 count as failed authentication.
				if (usuario == null || usuario.Id == 0)
				{
					// The denied attempt is audited and committed before throwing, so the rollback
					// below keeps it. The caller only sees "Acesso negado!", with no detail on
					// whether the name, password or status failed.
					new TransacaoRealizadaService().Salva(credenciais, "LOGIN", "LOGIN", "Acesso negado. Nome e/ou senha incorretos!");
					WorkingUnit.CommitTransaction();
					throw new Exception("Acesso negado!");
				}

				// Inactive users get the same generic message as wrong credentials. Only the audit
				// text tells the two cases apart.
				if (!usuario.Ativo)
				{
					new TransacaoRealizadaService().Salva(credenciais, "LOGIN", "LOGIN", "Acesso negado. Usuário inativo!");
					WorkingUnit.CommitTransaction();
					throw new Exception("Acesso negado!");
				}

				usuario.Repositorio = repositorio;

				// Verificar se o usuário já está logado, se não, criar uma sessão para ele.
				var session = SessionController.GetSession(credenciais.NomeDoBancoDeDados, usuario.Id) ??
				              SessionController.CreateSession(credenciais.NomeDoBancoDeDados, usuario, credenciais);

				// Validation errors are returned as a list, one entry per problem, after rolling
				// back. The session created above is not undone by that rollback.
				var erros = validator.ValidaOrdem(ordemDTO);

				if (erros.Any())
				{
					WorkingUnit.RollbackTransaction();

					return new OrdemDeCompraIntegracaoResponseDTO
					{
						IsSucesso = false,
						Erros = erros
					};
				}

				// An IdOrdem of 0 creates a new order. Otherwise the order is loaded, and a
				// missing order throws, which rolls back.
				var ordem = ordemDTO.IdOrdem == 0 ? new OrdemDeCompraBO() : repositorio.OrdensDeCompras.Consulta(ordemDTO.IdOrdem);

				if (ordem == null)
					throw new Exception("Ordem de compra não encontrada!");

				ordem.Repositorio = repositorio;

				// The DTO is applied to the order before the requisition loop, so
				// ordem.Requisicoes reflects the state after this update.
				ordem.Atualiza(ordemDTO);

				// Keyed by requisition id, so each changed requisition is saved once even when
				// several of its items change.
				var requisicoesAlteradas = new Dictionary<int, RequisicaoDeCompraBO>();

				// For each origin of each DTO item, every requisition of the order is searched for
				// items with the matching id. For example, an origin with IdItemDeRequisicao 7 and
				// Quantidade 5 sets item 7 of requisition 3 from 8 to 5 and records requisition 3.
				// An item whose quantity already matches is left alone, and a null Origens list is
				// treated as empty.
				foreach (var item in ordemDTO.Itens)
				{
					foreach (var origem in item.Origens ?? new List<OrdemDeCompraIntegracaoRequestDTO.OrigemDTO>())
					{
						foreach (var requisicao in ordem.Requisicoes)
						{
							foreach (var itemDaReq in requisicao.Itens.Where(i => i.Id == origem.IdItemDeRequisicao))
							{
								if (itemDaReq.Quantidade != origem.Quantidade)
								{
									itemDaReq.Quantidade = origem.Quantidade;

									if (!requisicoesAlteradas.ContainsKey(requisicao.Id))
										requisicoesAlteradas.Add(requisicao.Id, requisicao);
								}
							}
						}
					}
				}

				// Changed requisitions are saved before the order itself. Nothing is saved when no
				// quantity differed.
				if (requisicoesAlteradas.Any())
					repositorio.RequisicoesDeCompras.SalvaRequisicoes(requisicoesAlteradas.Values);

				// A new order that arrives already approved is approved through Aprova under the
				// current user. For an existing approved order with limit-based approval, the
				// user's ValorAlcadaCompras must be at least the net value. With a limit of 10000
				// and a value of 12000 the request throws and rolls back, while an equal value
				// passes.
				if (ordem.Id == 0 && ordem.IsAprovada)
				{
					ordem.Aprova(usuario);
				}
				else
				{
					if (ordem.IsAprovada && ordem.IsAprovacaoPorAlcada && usuario.ValorAlcadaCompras < ordem.ValorLiquidoEmMoedaCorrente)
						throw new Exception("Alçada insuficiente!");
				}

				repositorio.OrdensDeCompras.Salva(ordem);
				// ordem.Id is read after this call, both for the audit entry and for the response.
				repositorio.SubmitChanges();

				// Creation versus change is decided from the request's IdOrdem, not from the saved
				// order.
				var operacao = ordemDTO.IdOrdem == 0 ? "INCLUSÃO" : "ALTERAÇÃO";

				new TransacaoRealizadaService().Salva(session.SessionId, "ORDENS DE COMPRAS", operacao, ordem.Id);

				WorkingUnit.CommitTransaction();

				return new OrdemDeCompraIntegracaoResponseDTO
				{
					IsSucesso = true,
					IdOrdem = ordem.Id
				};
			}
			catch (Exception e)
			{
				// Any failure, including "Alçada insuficiente!" and a missing order, ends here and
				// is returned as a single-item error list. Only the denied-login audit rows
				// committed earlier survive the rollback.
				WorkingUnit.RollbackTransaction();

				return new OrdemDeCompraIntegracaoResponseDTO
				{
					IsSucesso = false,
					Erros = new List<string> { e.Message }
				};
			}
			finally
			{
				WorkingUnit.FinalizeWork();
			}
		}

		/// <summary>
		/// Builds a 19-column CSV in which each row's values must stay in the same order as the
		/// header list. Any column change has to be made in both lists.
		/// </summary>
		public Stream ListaBalancosDeLavouras(string token)
		{
			try
			{
				string nomeDoBancoDeDados = new ValidadorDeTokenDeAutenticacao().ValidaToken(token);
				WorkingUnit.InitWithoutSession(nomeDoBancoDeDados);

				WebOperationContext.Current.OutgoingResponse.ContentType = "text/csv";

				var balancos = new BalancoDeLavouraReader().ListaBalancos();

				var sb = new StringBuilder();

				var cabecalho = new List<string>
				{
					"Ano",
					"Safra",
					"Area",
					"DataDePlantioInicial",
					"DataDePlantioFinal",
					"Talhao",
					"Fazenda",
					"Cultura",
					"Variedade",
					"Producao",
					"Produtividade",
					"ReceitaBruta",
					"DeducoesDasReceitas",
					"ReceitaLiquida",
					"CustosVariaveis",
					"CustosFixos",
					"CustoTotal",
					"MargemDeContribuicao",
					"MargemLiquida"
				};

				sb.AppendLine(cabecalho.ToSeparatedString(";")); // Cabeçalho do CSV

				foreach (var balanco in balancos)
				{
					var valoresDaLinha = new List<string>
					{
						balanco.AnoAgricola,
						balanco.Safra
					};

					// Numbers use the server's current culture, so the decimal separator follows
					// it: 1234.5 becomes "1234,5" under pt-BR and "1234.5" under en-US.
					valoresDaLinha.Add(balanco.AreaDaLavoura.ToString(CultureInfo.CurrentCulture));
					// A missing planting date becomes an empty cell, which keeps the row at 19
					// columns.
					valoresDaLinha.Add(balanco.DataDePlantioInicial?.ToString("dd/MM/yyyy") ?? string.Empty);
					valoresDaLinha.Add(balanco.DataDePlantioFinal?.ToString("dd/MM/yyyy") ?? string.Empty);
					valoresDaLinha.Add(balanco.CodigoDoTalhao);
					valoresDaLinha.Add(balanco.NomeDaFazenda);
					valoresDaLinha.Add(balanco.NomeDaCultura);
					valoresDaLinha.Add(balanco.NomeDaVariedade);
					// ToString without an argument also uses the current culture, so this column
					// formats the same way as the others.
					valoresDaLinha.Add(balanco.ProducaoDaLavoura.ToString());
					valoresDaLinha.Add(balanco.Produtividade.ToString(CultureInfo.CurrentCulture));
					valoresDaLinha.Add(balanco.ReceitaBruta.ToString(CultureInfo.CurrentCulture));
					valoresDaLinha.Add(balanco.DeducoesDasReceitas.ToString(CultureInfo.CurrentCulture));
					valoresDaLinha.Add(balanco.ReceitaLiquida.ToString(CultureInfo.CurrentCulture));
					valoresDaLinha.Add(balanco.CustosVariaveis.ToString(CultureInfo.CurrentCulture));
					valoresDaLinha.Add(balanco.CustosFixos.ToString(CultureInfo.CurrentCulture));
					valoresDaLinha.Add(balanco.CustoTotal.ToString(CultureInfo.CurrentCulture));
					valoresDaLinha.Add(balanco.MargemDeContribuicao.ToString(CultureInfo.CurrentCulture));
					valoresDaLinha.Add(balanco.MargemLiquida.ToString(CultureInfo.CurrentCulture));

					sb.AppendLine(valoresDaLinha.ToSeparatedString(";"));
				}

				// Converted to UTF-8 through the Infra extensions, unlike the accounting exports
				// below, which use windows-1252.
				return sb.ToString().ChangeEncodingTo(Encoding.UTF8).ToMemoryStream();
			}
			catch (Exception e)
			{
				// On failure the error text itself becomes the body, with no error status. If the
				// failure happened after the content type was set, that text is still labelled
				// text/csv.
				return e.Message.ToMemoryStream();
			}
			finally
			{
				WorkingUnit.FinalizeWork();
			}
		}

		/// <summary>
		/// Exports every financing instalment as a 39-column CSV, with header and row lists kept in
		/// matching order.
		/// </summary>
		public Stream ListaParcelasDeFinanciamentos(string token)
		{
			try
			{
				string nomeDoBancoDeDados = new ValidadorDeTokenDeAutenticacao().ValidaToken(token);
				WorkingUnit.InitWithoutSession(nomeDoBancoDeDados);

				WebOperationContext.Current.OutgoingResponse.ContentType = "text/csv";

				// The filter selects any company, any supplier and a due period covering the full
				// range SQL Server datetime accepts, so no instalment is excluded by these fields.
				var filtro = new FiltroDoRelatorioDeFinanciamentosDTO
				{
					IdsEmpresas = new List<int>(),
					IdsFornecedores = new List<int>(),
					IsIncluirQualquerEmpresa = true,
					IsIncluirQualquerFornecedor = true,
					NomesDasEmpresas = "(QUALQUER)",
					NomesDosFornecedores = "(QUALQUER)",
					PeriodoDeVencimento = new BasicPeriodoDTO(SqlDateTime.MinValue.Value, SqlDateTime.MaxValue.Value)
				};

				var parcelas = new RelatorioDeFinanciamentosReader().GeraRelatorio(filtro).Parcelas;

				var sb = new StringBuilder();

				// The TaxaAnualDeJuros column is filled from the instalment's TaxaEfetivaDeJuros
				// property.
				var cabecalho = new List<string>
				{
					"CnpjDoFornecedor",
					"CpfDoFornecedor",
					"DataDaContratacao",
					"DataPagamento",
					"DataVencimento",
					"Garantia",
					"IdAnoAgricola",
					"IdContaAPagar",
					"IdContaCredito",
					"IdContrato",
					"IdEmpresa",
					"IdFornecedor",
					"IdImovelRural",
					"IdMoeda",
					"IdSituacaoDoCambio",
					"IdUnidadeDeNegocio",
					"MatriculaDoImovel",
					"NomeDaCategoria",
					"NomeDaEmpresa",
					"NomeDaMoeda",
					"NomeDaUnidadeDeNegocio",
					"NomeDoAnoAgricola",
					"NomeDoFornecedor",
					"NomeDoImovel",
					"NumeroDoContrato",
					"NumeroParcela",
					"Objeto",
					"TaxaAnualDeJuros",
					"TaxaDeCambioInicial",
					"TipoDeRecurso",
					"ValorDosJuros",
					"ValorOutrosAcrescimosEDescontos",
					"ValorPago",
					"ValorPrincipal",
					"ValorTomado",
					"ValorTotalDaContaAPagar",
					"ValorTotalDoInvestimento",
					"ValorPrincipalEmMoedaEstrangeira",
					"ValorDosJurosEmMoedaEstrangeira"
				};

				sb.AppendLine(cabecalho.ToSeparatedString(";")); // Cabeçalho do CSV

				foreach (var parcela in parcelas)
				{
					// Dates are fixed to dd/MM/yyyy. The money columns pass CurrentCulture
					// explicitly, while rates and foreign-currency values use the parameterless
					// ToString.
					var valoresDaLinha = new List<string>
					{
						parcela.CnpjDoFornecedor,
						parcela.CpfDoFornecedor,
						parcela.DataDaContratacao.ToString("dd/MM/yyyy"),
						parcela.DataPagamento?.ToString("dd/MM/yyyy"),
						parcela.DataVencimento.ToString("dd/MM/yyyy"),
						parcela.Garantia,
						parcela.IdAnoAgricola.ToString(),
						parcela.IdContaAPagar.ToString(),
						parcela.IdContaCredito.ToString(),
						parcela.IdContrato.ToString(),
						parcela.IdEmpresa.ToString(),
						parcela.IdFornecedor.ToString(),
						parcela.IdImovelRural.ToString(),
						parcela.IdMoeda.ToString(),
						parcela.IdSituacaoDoCambio.ToString(),
						parcela.IdUnidadeDeNegocio.ToString(),
						parcela.MatriculaDoImovel,
						parcela.NomeDaCategoria,
						parcela.NomeDaEmpresa,
						parcela.NomeDaMoeda,
						parcela.NomeDaUnidadeDeNegocio,
						parcela.NomeDoAnoAgricola,
						parcela.NomeDoFornecedor,
						parcela.NomeDoImovel,
						parcela.NumeroDoContrato,
						parcela.NumeroParcela,
						parcela.Objeto,
						parcela.TaxaEfetivaDeJuros.ToString(),
						parcela.TaxaDeCambioInicial.ToString(),
						parcela.TipoDeRecurso,
						parcela.ValorDosJuros.ToString(CultureInfo.CurrentCulture),
						parcela.ValorOutrosAcrescimosEDescontos.ToString(CultureInfo.CurrentCulture),
						parcela.ValorPago.ToString(CultureInfo.CurrentCulture),
						parcela.ValorPrincipal.ToString(CultureInfo.CurrentCulture),
						parcela.ValorTomado.ToString(CultureInfo.CurrentCulture),
						parcela.ValorTotalDaContaAPagar.ToString(CultureInfo.CurrentCulture),
						parcela.ValorTotalDoInvestimento.ToString(CultureInfo.CurrentCulture),
						parcela.ValorPrincipalEmMoedaEstrangeira.ToString(),
						parcela.ValorDosJurosEmMoedaEstrangeira.ToString()
					};

					sb.AppendLine(valoresDaLinha.ToSeparatedString(";"));
				}

				return sb.ToString().ChangeEncodingTo(Encoding.UTF8).ToMemoryStream();
			}
			catch (Exception e)
			{
				return e.Message.ToMemoryStream();
			}
			finally
			{
				WorkingUnit.FinalizeWork();
			}
		}

		/// <summary>
		/// Exports budgeted-versus-actual figures for one budget identified by number and version,
		/// both of which arrive as text and are converted with ToInt.
		/// </summary>
		public Stream ListaOrcadoRealizado(string token, string numeroOrcamento, string versaoOrcamento)
		{
			try
			{
				string nomeDoBancoDeDados = new ValidadorDeTokenDeAutenticacao().ValidaToken(token);
				WorkingUnit.InitWithoutSession(nomeDoBancoDeDados);

				WebOperationContext.Current.OutgoingResponse.ContentType = "text/csv";

				var orcamento = new OrcamentoReader().ConsultaOrcamentoPorNumeroEVersao(numeroOrcamento.ToInt(), versaoOrcamento.ToInt());

				// A missing budget throws, and the catch returns the message as the stream body.
				if (orcamento == null)
					throw new Exception("Orçamento não encontrado.");

				var idsOrcamentos = new List<int> { orcamento.Id };
				// Only this budget's id is passed, together with the Competência regime. Calcula
				// runs before the monthly properties are read below.
				var orcadoRealizado = new OrcadoRealizadoReader().ConsultaOrcadoRealizado(idsOrcamentos, "Competência");
				orcadoRealizado.Calcula();

				var sb = new StringBuilder();

				var cabecalho = new List<string>
				{
					"Conta"
				};

				// Months are taken only from the year of DataInicial, comparing each month's first
				// day against the budget's range. A budget starting on day 15 of month 3 skips
				// month 3, because its first day falls before DataInicial, and starts at month 4.
				// Months in a following year are never included.
				for (int i = 1; i <= 12; i++)
				{
					var dataI = new DateTime(orcamento.DataInicial.Year, i, 1);
					string nomeMes;

					if (dataI < orcamento.DataInicial || dataI > orcamento.DataFinal)
						continue;
						
					nomeMes = dataI.ToString("MM/yyyy");

					cabecalho.Add(nomeMes + " Orcado");
					cabecalho.Add(nomeMes + " Realizado");
					cabecalho.Add(nomeMes + " Diferença");
					cabecalho.Add(nomeMes + " %");
				}

				sb.AppendLine(cabecalho.ToSeparatedString(";")); // Cabeçalho do CSV

				foreach (var verba in orcadoRealizado.Verbas)
				{
					// Rows with IdConta of zero or below are left out of the export.
					if (verba.IdConta <= 0)
						continue;

					var valoresDaLinha = new List<string>
					{
						verba.DescricaoDaConta
					};

					// This loop repeats the header's month filter so that each kept month adds
					// exactly four cells, aligned with the four header columns.
					for (int i = 1; i <= 12; i++)
					{
						var dataI = new DateTime(orcamento.DataInicial.Year, i, 1);

						if (dataI < orcamento.DataInicial || dataI > orcamento.DataFinal)
							continue;

						// Property names are built with a two-digit month, so i = 3 reads
						// ValorOrcado03. A missing property makes GetProperty return null and
						// throws, and the cast only succeeds for decimal properties.
						decimal valorOrcado = (decimal)verba.GetType().GetProperty($"ValorOrcado{i:00}").GetValue(verba);
						decimal valorRealizado = (decimal)verba.GetType().GetProperty($"ValorRealizado{i:00}").GetValue(verba);
						decimal valorDiferenca = (decimal)verba.GetType().GetProperty($"ValorDiferenca{i:00}").GetValue(verba);
						decimal percentualRealizada = (decimal)verba.GetType().GetProperty($"PercentagemRealizada{i:00}").GetValue(verba);

						// Formatted with two decimals in the current culture. The percentage gets
						// a trailing "%" instead of being scaled.
						valoresDaLinha.Add(valorOrcado.ToString("0.00"));
						valoresDaLinha.Add(valorRealizado.ToString("0.00"));
						valoresDaLinha.Add(valorDiferenca.ToString("0.00"));
						valoresDaLinha.Add(percentualRealizada.ToString("0.00") + "%");
					}
					
					sb.AppendLine(valoresDaLinha.ToSeparatedString(";"));
				}

				return sb.ToString().ChangeEncodingTo(Encoding.UTF8).ToMemoryStream();
			}
			catch (Exception e)
			{
				return e.Message.ToMemoryStream();
			}
			finally
			{
				WorkingUnit.FinalizeWork();
			}
		}

		/// <summary>
		/// Exports all accounting entries as a 26-column CSV. Header order must match the row list
		/// below.
		/// </summary>
		public Stream ListaLancamentosContabeis(string token)
		{
			try
			{
				string nomeDoBancoDeDados = new ValidadorDeTokenDeAutenticacao().ValidaToken(token);
				WorkingUnit.InitWithoutSession(nomeDoBancoDeDados);

				WebOperationContext.Current.OutgoingResponse.ContentType = "text/csv";

				// The parameterless ListaLancamentos returns every entry.
				// ListaLancamentosContabeisDoPeriodo uses the dated overload.
				List<BILancamentoContabilDBView> lancamentos = new BILancamentoContabilReader().ListaLancamentos();

				var sb = new StringBuilder();

				var cabecalho = new List<string>()
				{
					"IdLancamento",
					"DataReferencia",
					"Historico",
					"ComplementoDoHistorico",
					"NumeroDocumento",
					"Origem",
					"IdOrigem",
					"RazaoSocialEmpresa",
					"NomeFantasiaEmpresa",
					"AnoAgricola",
					"Classificacao",
					"ContaContabil",
					"CodigoReduzido",
					"RazaoSocialClifor",
					"NomeFantasiaClifor",
					"UnidadeDeNegocio",
					"CentroDeCusto",
					"Fazenda",
					"Talhao",
					"Cultura",
					"Safra",
					"Variedade",
					"AreaLavoura",
					"ValorTotal",
					"ValorDebito",
					"ValorCredito"
				};

				sb.AppendLine(cabecalho.ToSeparatedString(";")); //Cabeçalho do CSV

				foreach (var lancamento in lancamentos)
				{
					var valoresDaLinha = new List<string>
					{
						lancamento.IdLancamento.ToString(),
						lancamento.DataReferencia.ToString("dd/MM/yyyy"),
						lancamento.Historico,
						lancamento.ComplementoDoHistorico,
						lancamento.NumeroDocumento,
						lancamento.Origem,
						lancamento.IdOrigem.ToString(),
						lancamento.RazaoSocialEmpresa,
						lancamento.NomeFantasiaEmpresa,
						lancamento.AnoAgricola,
						lancamento.Classificacao,
						lancamento.ContaContabil,
						lancamento.CodigoReduzido.ToString(),
						lancamento.RazaoSocialClifor,
						lancamento.NomeFantasiaClifor,
						lancamento.UnidadeDeNegocio,
						lancamento.CentroDeCusto,
						lancamento.Fazenda,
						lancamento.Talhao,
						lancamento.Cultura,
						lancamento.Safra,
						lancamento.Variedade,
						lancamento.AreaLavoura.ToString(),
						lancamento.ValorTotal.ToString(CultureInfo.CurrentCulture),
						lancamento.ValorDebito.ToString(CultureInfo.CurrentCulture),
						lancamento.ValorCredito.ToString(CultureInfo.CurrentCulture)

					};

					sb.AppendLine(valoresDaLinha.ToSeparatedString(";"));
				}

				// Usa windows-1252 (ANSI Latino I) para os caracteres acentuados.
				return new MemoryStream(Encoding.GetEncoding("windows-1252").GetBytes(sb.ToString()));
			}
			catch (Exception e)
			{
				// Error text goes through ToMemoryStream rather than the windows-1252 encoder used
				// for a successful export.
				return e.Message.ToMemoryStream();
			}
			finally
			{
				WorkingUnit.FinalizeWork();
			}
		}

		/// <summary>
		/// Same 26-column layout as ListaLancamentosContabeis, restricted to a date range passed as
		/// text.
		/// </summary>
		public Stream ListaLancamentosContabeisDoPeriodo(string token, string dataInicial, string dataFinal)
		{
			try
			{
				string nomeDoBancoDeDados = new ValidadorDeTokenDeAutenticacao().ValidaToken(token);
				WorkingUnit.InitWithoutSession(nomeDoBancoDeDados);

				WebOperationContext.Current.OutgoingResponse.ContentType = "text/csv";

				// ToDateTime is called without a format here, unlike the yyyyMMdd endpoints, so
				// the accepted text depends on that extension's default parsing.
				DateTime? dataInicialConvertida = dataInicial.ToDateTime();
				DateTime? dataFinalConvertida = dataFinal.ToDateTime();

				// Each date must parse and lie strictly inside the SQL Server datetime range.
				// Values exactly at either bound are rejected along with unparseable ones, and the
				// ArgumentException becomes the response body.
				if (!dataInicialConvertida.HasValue || dataInicialConvertida.Value <= SqlDateTime.MinValue.Value || dataInicialConvertida.Value >= SqlDateTime.MaxValue.Value ||
					!dataFinalConvertida.HasValue || dataFinalConvertida.Value <= SqlDateTime.MinValue.Value || dataFinalConvertida.Value >= SqlDateTime.MaxValue.Value)
					throw new ArgumentException("Datas inválidas.");

				var lancamentos = new BILancamentoContabilReader().ListaLancamentos(dataInicialConvertida.Value, dataFinalConvertida.Value);

				var sb = new StringBuilder();

				var cabecalho = new List<string>()
				{
					"IdLancamento",
					"DataReferencia",
					"Historico",
					"ComplementoDoHistorico",
					"NumeroDocumento",
					"Origem",
					"IdOrigem",
					"RazaoSocialEmpresa",
					"NomeFantasiaEmpresa",
					"AnoAgricola",
					"Classificacao",
					"ContaContabil",
					"CodigoReduzido",
					"RazaoSocialClifor",
					"NomeFantasiaClifor",
					"UnidadeDeNegocio",
					"CentroDeCusto",
					"Fazenda",
					"Talhao",
					"Cultura",
					"Safra",
					"Variedade",
					"AreaLavoura",
					"ValorTotal",
					"ValorDebito",
					"ValorCredito"
				};

				sb.AppendLine(cabecalho.ToSeparatedString(";")); //Cabeçalho do CSV

				foreach (var lancamento in lancamentos)
				{
					var valoresDaLinha = new List<string>
					{
						lancamento.IdLancamento.ToString(),
						lancamento.DataReferencia.ToString("dd/MM/yyyy"),
						lancamento.Historico,
						lancamento.ComplementoDoHistorico,
						lancamento.NumeroDocumento,
						lancamento.Origem,
						lancamento.IdOrigem.ToString(),
						lancamento.RazaoSocialEmpresa,
						lancamento.NomeFantasiaEmpresa,
						lancamento.AnoAgricola,
						lancamento.Classificacao,
						lancamento.ContaContabil,
						lancamento.CodigoReduzido.ToString(),
						lancamento.RazaoSocialClifor,
						lancamento.NomeFantasiaClifor,
						lancamento.UnidadeDeNegocio,
						lancamento.CentroDeCusto,
						lancamento.Fazenda,
						lancamento.Talhao,
						lancamento.Cultura,
						lancamento.Safra,
						lancamento.Variedade,
						lancamento.AreaLavoura.ToString(),
						lancamento.ValorTotal.ToString(CultureInfo.CurrentCulture),
						lancamento.ValorDebito.ToString(CultureInfo.CurrentCulture),
						lancamento.ValorCredito.ToString(CultureInfo.CurrentCulture)
					};

					sb.AppendLine(valoresDaLinha.ToSeparatedString(";"));
				}

				// Usa windows-1252 (ANSI Latino I) para os caracteres acentuados.
				return new MemoryStream(Encoding.GetEncoding("windows-1252").GetBytes(sb.ToString()));
			}
			catch (Exception e)
			{
				return e.Message.ToMemoryStream();
			}
			finally
			{
				WorkingUnit.FinalizeWork();
			}
		}

		/// <summary>
		/// Exports agricultural costs by stage as a 13-column CSV. Its header names contain
		/// accented letters, which the windows-1252 encoding below can represent.
		/// </summary>
		public Stream ListaCustosAgricolasPorEtapa(string token)
		{
			try
			{
				string nomeDoBancoDeDados = new ValidadorDeTokenDeAutenticacao().ValidaToken(token);
				WorkingUnit.InitWithoutSession(nomeDoBancoDeDados);

				WebOperationContext.Current.OutgoingResponse.ContentType = "text/csv";

				List<CustoAgricolaPorEtapaDBView> custos = new BICustosAgricolasPorEtapaReader().ListaCustos();

				var sb = new StringBuilder();

				var cabecalho = new List<string>()
				{
					"Ano Agrícola",
					"Safra",
					"Cultura",
					"Variedade",
					"Fazenda",
					"Talhão",
					"Área",
					"Etapa",
					"Operação",
					"Classificação",
					"Conta",
					"Insumo",
					"Valor"
				};

				sb.AppendLine(cabecalho.ToSeparatedString(";")); // Cabeçalho do CSV

				foreach (var custo in custos)
				{ 
					// Area and Valor use "#,##0.00" with group separators, so 1234.5 becomes
					// "1.234,50" under pt-BR and "1,234.50" under en-US.
					var valoresDaLinha = new List<string>
					{
						custo.AnoAgricola,
						custo.Safra,
						custo.Cultura,
						custo.Variedade,
						custo.Fazenda,
						custo.Talhao,
						custo.Area.ToString("#,##0.00"),
						custo.Etapa,
						custo.Operacao,
						custo.Classificacao,
						custo.Conta,
						custo.Insumo,
						custo.Valor.ToString("#,##0.00")
					};

					sb.AppendLine(valoresDaLinha.ToSeparatedString(";"));
				}

				// Usa windows-1252 (ANSI Latino I) para os caracteres acentuados.
				return new MemoryStream(Encoding.GetEncoding("windows-1252").GetBytes(sb.ToString()));
			}
			catch (Exception e)
			{
				return e.Message.ToMemoryStream();
			}
			finally
			{
				WorkingUnit.FinalizeWork();
			}
		}
	}
}
