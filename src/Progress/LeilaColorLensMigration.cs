/*
 * Gives one picture its red, blue and yellow masked image paths: Execute reads the pictures
 * directory, finds the image whose file path is exactly pictures/dontForget.img, sets its three
 * mask paths, and writes the directory back.
 */
using System.Collections;
using Cysharp.Threading.Tasks;
using Event;
using Files;
using Models;
using Progress.Actions;

namespace Progress
{
    public class LeilaColorLensMigration: DEAction
    {
        const string PICTURES_FODLER_ID = "pictures";
        const string LEILA_FILEPATH = "pictures/dontForget.img";

        const string LEILA_R_IMAGEPATH = "PicturesFolder/leila_R";
        const string LEILA_B_IMAGEPATH = "PicturesFolder/leila_B";
        const string LEILA_Y_IMAGEPATH = "PicturesFolder/leila_Y";
        
        public DEActionId ActionId { get; }
        
        public bool IsDebugIgnorable => true;

        public IEnumerator Execute()
        {
            DEDirectory directory = null;
            
            yield return FileIO.ReadDirectoryFromIDAsync(PICTURES_FODLER_ID, DEUser.Halibut)
                               .ContinueWith(result => directory = result).ToCoroutine();

            // Entries are filtered in turn by img type, DEImage data and full file path; every
            // entry passing all three gets the paths, and if none passes the directory is written
            // back unchanged.
            foreach (var file in directory.fileList)
            {
                if (file.type != DEFileType.img) continue;

                if (file.data is not DEImage image) continue;

                if (file.GetFilepath() != LEILA_FILEPATH) continue;
                
                image.redMaskedImagePath = LEILA_R_IMAGEPATH;
                image.blueMaskedImagePath = LEILA_B_IMAGEPATH;
                image.yellowMaskedImagePath = LEILA_Y_IMAGEPATH;
            }
            
            yield return FileIO.WriteOnProgressDirectoryAsync(directory, PICTURES_FODLER_ID, null, DEOSFileOperationType.FileWritten, DEUser.Halibut);
        }
    }
}
