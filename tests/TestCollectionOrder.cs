using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;
using Xunit.Abstractions;

// Collections run by name, so "0 First launch of the process" (the game's once-a-process setup) runs first.
[assembly: TestCollectionOrderer("GolfMini.Tests.CollectionsByName", "GolfMini.Tests")]

namespace GolfMini.Tests
{
    public class CollectionsByName : ITestCollectionOrderer
    {
        public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> testCollections)
        {
            return testCollections.OrderBy(c => c.DisplayName, StringComparer.Ordinal);
        }
    }
}
