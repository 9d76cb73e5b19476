using System.Threading.Tasks;
using Windows;

namespace Models {
    /// <summary>
    /// OpenFileAction still sends the file-opened event before this returns null.
    /// </summary>
    public class DECorruptedFile : DEFileData {
        // No software opens a corrupted file
        protected override Task<WindowController> OnOpenFile(WindowRecipe windowRecipe) {
            return Task.FromResult<WindowController>(null);
        }
    }
}
