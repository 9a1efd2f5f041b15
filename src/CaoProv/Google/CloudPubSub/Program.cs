/*
 * Starts the provider executable as a COM server, registering CaoManagedProvController as the
 * class it serves and then running the server.
 */
using ORiN2.ManagedCaoProvBase;

namespace CaoProv.Google.CloudPubSub
{
    internal class Program
    {
        private static void Main(string[] args)
        {
            ExeCOMServer.Initialize(typeof(CaoManagedProvController));
            //ExeCOMServerクラスを使って、C#+COMサーバとして起動する
            ExeCOMServer.Instance.Run();
        }
    }
}
