// WinForms under Mono is not safe with test classes running in parallel.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
