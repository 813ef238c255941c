// Stand-in for the company's server: command line start, `dotnet run --project stubs/Servidor -- --porta 5080 [--seed arquivo]`.
using System;
using System.Threading;
using Servidor;

int porta = 5080;
string seed = null;
for (int i = 0; i + 1 < args.Length; i += 2)
{
    if (args[i] == "--porta")
        porta = int.Parse(args[i + 1]);
    else if (args[i] == "--seed")
        seed = args[i + 1];
}

using var servidor = new ServidorLocal(Dados.Carregar(seed));
Console.WriteLine(servidor.Iniciar(porta));
Thread.Sleep(Timeout.Infinite);
