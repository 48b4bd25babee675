/*
 * Defines a named folder tree that exposes its subfolders and files and looks up children by name.
 */
using System.Collections.Generic;

namespace Tobii.Statistics.Client.Common.Infrastructure
{
  public interface IFolderStorage
  {
    string Name { get; }
    ICollection<IFolderStorage> SubFolders { get; }
    ICollection<IFile> Files { get; }
    IFolderStorage Folder(string name);
    IFile File(string name);
  }
}
