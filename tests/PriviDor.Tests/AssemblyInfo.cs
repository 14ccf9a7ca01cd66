using Xunit;

// The tests point the stand-ins at their folders through process-wide environment variables
// (PHONE_MEDIA, PHONE_LOCAL, ...), so test classes run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
