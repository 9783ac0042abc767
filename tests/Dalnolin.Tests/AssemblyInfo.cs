using Xunit;

// The tests share static state (PlayerPrefs, the engine's scene, Matching.type): one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
