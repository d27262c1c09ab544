using System.Collections.Generic;
using System.Linq;
using Xunit;
using Xunit.Abstractions;

// The engine stand-in is one static world, as Unity's is: tests run one at a time, in the same order every run.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: TestCollectionOrderer("Island.Tests.ByName", "Island.Tests")]

namespace Island.Tests {
	public class ByName : ITestCollectionOrderer {
		public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> collections) =>
			collections.OrderBy(c => c.DisplayName);
	}
}
