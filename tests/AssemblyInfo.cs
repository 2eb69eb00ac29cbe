using Xunit;

// The frame loop, scenes and the container are process-wide, as in Unity: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
