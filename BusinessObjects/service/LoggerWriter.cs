using System;

namespace BusinessObjects.service
{
    /// <summary>Registro de falhas das tarefas agendadas, na saída de erros do programa.</summary>
    public static class LoggerWriter
    {
        public static void Write(string mensagem)
        {
            Console.Error.WriteLine("{0:yyyy-MM-dd HH:mm:ss} {1}", DateTime.Now, mensagem);
        }
    }
}
