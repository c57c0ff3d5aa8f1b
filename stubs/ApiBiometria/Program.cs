// Stand-in for the biometrics API server: `mono ApiBiometria.exe <port>` serves it on 127.0.0.1 until the process ends.
using System;
using System.Threading;

namespace ApiBiometria
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length != 1 || !int.TryParse(args[0], out int xPorta))
            {
                Console.Error.WriteLine("uso: mono ApiBiometria.exe <porta>");
                return 2;
            }

            ServidorApiBiometria xServidor = new ServidorApiBiometria(xPorta);
            xServidor.Iniciar();
            Console.WriteLine("ApiBiometria ouvindo em " + xServidor.Url);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
