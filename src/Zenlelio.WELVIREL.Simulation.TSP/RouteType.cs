namespace Zenlelio.WELVIREL.Simulation.TSP
{
    /// <summary>
    /// Tests check that RoundTrip routes from both solvers begin with station 0.
    /// </summary>
    public enum RouteType
    {
        /// <summary>
        /// Start and end of the route are free.
        /// </summary>
        ClosedRoute,
        /// <summary>
        /// The route starts at station 0, the depot.
        /// </summary>
        RoundTrip
    }
}
