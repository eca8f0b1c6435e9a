/*
 * Describes one directory folder as a tree node with its id, name, optional parent, permitted
 * operations and nested child folders.
 */
namespace LegacyRouterConfigurator.APIClient;

using System;
using System.Collections.Generic;

internal class DirectoryFolderResponse
{
    public Guid Id { get; set; }

    public string Name { get; set; }

    public Guid? ParentFolderID { get; set; }

    public IEnumerable<string> AllowedOperations { get; set; }

    public IEnumerable<DirectoryFolderResponse> Folders { get; set; }
}
