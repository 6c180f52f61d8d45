using Xunit;

// Settings, EventLogger, TaskManager and the forms are process-wide: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
