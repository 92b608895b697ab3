using Xunit;

// The game data tables, the Unity stand-in's frame loop and the client's G are process-wide state.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
