/*
 * Lets the KinematicsLib solver poll for cancellation: each IsCancelled call just reads whether
 * the wrapped token has been cancelled.
 */
using Zenlelio.WELVIREL.Simulation.KinematicsLibCLR;

namespace Zenlelio.WELVIREL.Simulation.TSP
{
    class KinematicsLibCancellationController : CancellationController
    {
        readonly System.Threading.CancellationToken CancellationToken;

        public KinematicsLibCancellationController(System.Threading.CancellationToken cancellationToken)
        {
            CancellationToken = cancellationToken;
        }

        public override bool IsCancelled()
        {
            return CancellationToken.IsCancellationRequested;
        }
    }
}
