// The parts keep their state in static fields and in files under the runner's folder.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
