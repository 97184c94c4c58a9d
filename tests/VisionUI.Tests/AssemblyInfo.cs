using Xunit;

// Every test sets up the one static vision environment (VisionEnv), so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
