/*
 * Looks a token up through a new repository and returns the database name stored with it, throwing
 * when the token is null or not found.
 */
using System;
using DataAccess.Context;
using Domain.Integracao;
using Infra.TypeExtension;

namespace VeldeVik.localServices
{
    public class ValidadorDeTokenDeAutenticacao
    {
        public string ValidaToken(string token)
        {
            TokenDeAutenticacaoBO tokenBO = new Repositorio().TokensDeAutenticacao.Consulta(token);
            
            if (token == null || tokenBO == null)
            {
                throw new Exception("Token inválido!");
            }
                
            return tokenBO.NomeDoBancoDeDados;
        }
    }
}
