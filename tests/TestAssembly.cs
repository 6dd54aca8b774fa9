using System.Collections.Generic;
using System.Linq;
using Xunit;
using Xunit.Abstractions;

// The Unity stand-in is one process-wide player: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: TestCollectionOrderer("GolfMini.Tests.FirstLaunchRunsFirst", "GolfMini.Tests")]

namespace GolfMini.Tests
{
    /// <summary>
    /// Tests that need what the game sets up once per process on its first splash launch
    /// (MainConfiguration.Start: the store on Android/iOS, push notifications).
    /// </summary>
    [CollectionDefinition(Name)]
    public class FirstLaunch { public const string Name = "first launch"; }

    /// <summary>Runs the "first launch" collection before the others, which keep their order.</summary>
    public class FirstLaunchRunsFirst : ITestCollectionOrderer
    {
        public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> testCollections)
        {
            return testCollections.OrderBy(c => c.DisplayName == FirstLaunch.Name ? 0 : 1);
        }
    }
}
