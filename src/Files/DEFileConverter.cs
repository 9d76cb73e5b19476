using System;
using System.Collections.Generic;
using System.Linq;
using Models;

namespace Files
{
    public static class DEFileConverter
    {
        /// <summary>
        /// Converts the given file into a new file type based on if the incoming file has cross type data available
        /// </summary>
        public static DEFile ConvertFile(DEFileType expectedType, string newFileName, DEFile file)
        {
            //Add the original file data into file's crossTypeData list, in case we need it for conversions later
            DECrossTypeData originalDataCrossType = new DECrossTypeData
            {
                type = file.type,
                data = file.data,
                fileName = file.filename,
            };
            //Make sure we don't add corrupted to the crossTypeData
            if (originalDataCrossType.type != DEFileType.corrupted)
            {
                if (!file.crossTypeData.Contains(originalDataCrossType))
                {
                    file.crossTypeData.Add(originalDataCrossType);
                }
            }

            DECrossTypeData newData = GetCrossEquivalentFileData(expectedType, newFileName, file);

            //VISUAL INDICATORS OF CONVERSION GOES HERE
            if (newData == null)
            {
                file.filename = newFileName;
                file.type = DEFileType.corrupted;
                file.data = new DECorruptedFile();

                //Visual indicator for users that their intended conversion failed
                Event.DENotificationEvent.Sender.SendWarning("FileSystemExceptionTitle", "FileConversionInvalidBody", Windows.WindowSpawningType.Centered, default, false);

                return file;
            }

            // The file takes the requested name, not the name stored with the matched data.
            file.filename = newFileName;
            file.type = expectedType;
            file.data = newData.data;

            return file;
        }

        /// <summary>
        /// Priority is a same-type entry whose name matches newFileName ignoring case, then a
        /// same-type baseCrossTypeData, then the last same-type entry in list order, then the
        /// notepage/storyteller text copy, else null. There is no fuzzy name ranking.
        /// </summary>
        private static DECrossTypeData GetCrossEquivalentFileData(DEFileType expectedType, string newFileName, DEFile file)
        {
            //Search the crossTypeData list for a file with matching filtetype, and the priority of file selected is based on the closest string match
            IEnumerable<DECrossTypeData> matchingCrossTypes = file.crossTypeData.Where(crossTypeData => crossTypeData.type == expectedType);
            DECrossTypeData closestMatch = null;
            bool foundExactMatch = false;
            foreach (DECrossTypeData candidateMatch in matchingCrossTypes)
            {
                //Ignore case during closest file name type matching
                if (string.Equals(candidateMatch.fileName, newFileName, StringComparison.OrdinalIgnoreCase))
                {
                    closestMatch = candidateMatch;
                    foundExactMatch = true;
                    break;
                }
                closestMatch = candidateMatch;
            }

            //See if we can do preset cross type default conversions from data we have in File Scriptable with defined default cross file conversions
            if (!foundExactMatch && file.baseCrossTypeData != null && file.baseCrossTypeData.type == expectedType)
            {
                // The base entry is returned without being removed, so it can serve any number of
                // conversions.
                return file.baseCrossTypeData;
            }

            //Remove the current file type from the crossTypeData list so we don't have 2 copies of the same type list
            if (closestMatch != null)
            {
                // A matched history entry is consumed, while the data being replaced was just
                // saved again in ConvertFile.
                file.crossTypeData.Remove(closestMatch);
                return closestMatch;
            }

            //Set hand-made special case file type conversions here

            switch (file.type)
            {
                case DEFileType.npg:
                    // Only the text carries over, and the returned entry has no fileName.
                    // file.data must be a DENotepage or the cast throws.
                    if (expectedType == DEFileType.stp)
                    {
                        DEStoryteller storytellerData = new DEStoryteller
                        {
                            text = ((DENotepage)file.data).text
                        };
                        return new DECrossTypeData
                        {
                            type = DEFileType.stp,
                            data = storytellerData
                        };
                    }
                    break;
                case DEFileType.stp:
                    if (expectedType == DEFileType.npg)
                    {
                        DENotepage notepageData = new DENotepage
                        {
                            text = ((DEStoryteller)file.data).text
                        };
                        return new DECrossTypeData
                        {
                            type = DEFileType.npg,
                            data = notepageData
                        };
                    }
                    break;
            }

            return null;
        }
    }
}
