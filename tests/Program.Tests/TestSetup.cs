// The parts keep process-wide state (Serilog's static logger, PATH and the stand-ins' settings,
// the helper service), so test classes run one after another.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
