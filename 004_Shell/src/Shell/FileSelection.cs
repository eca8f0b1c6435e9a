using System;
using System.Collections.Generic;

namespace Shell;

public sealed class FileSelection
{
    private readonly IReadOnlyList<Credentials3> _inProgress;

    public FileSelection(IReadOnlyList<Credentials3> requests)
    {
        // Empty lists are rejected as well as null.
        if (requests == null || requests.Count == 0)
            throw new ArgumentNullException(nameof(requests));

        _inProgress = requests;
    }

    public IReadOnlyList<Credentials3> GetFiles()
    {
        return _inProgress;
    }
}
