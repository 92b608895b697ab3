/*
 * Calls UnitySlimTaskFactory.Create with each listed result type, so that these generic
 * instantiations are referenced in code for ahead-of-time compilation on iOS.
 */
using Akka.Interfaced.SlimSocket.Client;
using Domain;
using System.Collections.Generic;
using System.Numerics;

namespace Mivorio
{
    public class IosAotWorkaround
    {
        public IosAotWorkaround()
        {
        }

        public void Dummy_UnitySlimTaskFactory_Create()
        {
            var factory = new UnitySlimTaskFactory();
            // The tasks that are created are discarded; only the calls matter.
            factory.Create<int>();
            factory.Create<System.Tuple<int, int>>();
            factory.Create<System.Tuple<int, long, long>>();
            factory.Create<System.Tuple<int, int, bool, bool>>();
            factory.Create<System.Tuple<int, List<BlueprintGachaResult>>>();
            factory.Create<System.Tuple<int, bool>>();
            factory.Create<System.Tuple<int, BigInteger>>();
            factory.Create<System.Tuple<int, MiniGameResult>>();
            factory.Create<System.Tuple<int, byte[]>>();
            factory.Create<System.Tuple<int, GmLevel>>();
        }
    }
}
