namespace Insight.CFD.TestCases
{
    /// <summary>
    /// Description of the ABL test to check mesh adaption with typical turbulence model as well as common laminar boundary layer
    /// </summary>
    enum ABLTestSetup
    {
        /// <summary>
        /// Available profiles are [ U(uniform), TKE, TED ], with TKE being a 0 gradient implementation with a fixed value
        /// </summary>
        Laminar,
        /// <summary>
        /// Has value 1; Laminar, at zero, is the default setup.
        /// </summary>
        HargreavesWright2006
    }
}
