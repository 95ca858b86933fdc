// Starts the two fuel-server stand-ins (see ServidorTortaRix, ServidorNuntec) on loopback:
//   mono stubs/bin/Debug/net48/Stubs.exe [pasta dos arquivos = stubs/abastecimentos] [porta TortaRix = 8516] [porta Nuntec = 8517]
// The acknowledgements the TortaRix stand-in receives go to dados/tortarix-confirmacoes.json.
using System;
using System.IO;
using System.Threading;

namespace Stubs
{
    public static class ServidoresDeAbastecimentos
    {
        public static void Main(string[] args)
        {
            var pasta = args.Length > 0 ? args[0] : Path.Combine("stubs", "abastecimentos");
            var portaTortaRix = args.Length > 1 ? int.Parse(args[1]) : 8516;
            var portaNuntec = args.Length > 2 ? int.Parse(args[2]) : 8517;
            var tortaRix = new ServidorTortaRix(portaTortaRix, Path.Combine(pasta, "tortarix.json"), Path.Combine("dados", "tortarix-confirmacoes.json"));
            var nuntec = new ServidorNuntec(portaNuntec, Path.Combine(pasta, "nuntec.json"));
            tortaRix.Inicia();
            nuntec.Inicia();
            Console.WriteLine("TortaRix: " + tortaRix.Endereco);
            Console.WriteLine("Nuntec: " + nuntec.Endereco);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
