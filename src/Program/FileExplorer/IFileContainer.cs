/*
 * Contract shared by file-hosting views: it exposes the host window, container kind and settable
 * selection lists, and receives select, deselect and open callbacks from files plus a sorting
 * order.
 */
using System.Collections.Generic;
using Files;
using Models;
using OS;
using Windows;

namespace Program.FileExplorer
{
    public interface IFileContainer
    {
        WindowController Window { get; }
        DEFileContainerType ContainerType { get; }
        List<SelectableFile> SelectableFiles { get; set; }
        List<DEFile> CurrentSelectedFiles { get; set; }
        public void FileSelectCallback(DEFile file);
        public void FileDeselectCallback();
        public void FileOpenCallback(DEFile file, SelectableFile selectableFile);
        public int GetSortingOrder();
    }
}
